/*
 * Error with no fields beyond the inherited message. It writes its own $classname and message, and
 * reads the message back before letting FuzzNetError finish deserialising.
 */
namespace EvneDor.CloudDocument.Core {
    public class IncompatibleClientError : FuzzNetError {
        public IncompatibleClientError() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.IncompatibleClientError";
            json["message"] = this.message;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}
