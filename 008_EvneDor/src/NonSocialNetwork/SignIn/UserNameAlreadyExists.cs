/*
 * Error type that writes and reads a message member, which it does not declare itself, together
 * with its own class name.
 */
namespace EvneDor.NonSocialNetwork.SignIn {
    public class UserNameAlreadyExists : FuzzNetError {
        public UserNameAlreadyExists() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.NonSocialNetwork.SignIn.UserNameAlreadyExists";
            // The message is written here as well as by whatever the base does, and the value here
            // is the one left in the dictionary.
            json["message"] = this.message;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The message is read before the base Deserialise runs.
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}
