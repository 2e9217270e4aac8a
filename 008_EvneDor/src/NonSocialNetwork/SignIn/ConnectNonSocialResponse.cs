/*
 * Response type with no fields of its own; it passes the dictionary through to the base response
 * members and tags it with this class name.
 */
namespace EvneDor.NonSocialNetwork.SignIn {
    public class ConnectNonSocialResponse : SelnoRelResponse {
        public ConnectNonSocialResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This comes after the base call, so it replaces any "$classname" the base set.
            json["$classname"] = @"EvneDor.NonSocialNetwork.SignIn.ConnectNonSocialResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
