/*
 * Error carrying only the inherited message under its own $classname. Its part is written after
 * the FuzzNetError base and read back before it.
 */
namespace EvneDor.CloudDocument.Core {
    public class NoSuchDocumentError : FuzzNetError {
        public NoSuchDocumentError() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // Replaces any $classname the base wrote.
            json["$classname"] = @"EvneDor.CloudDocument.Core.NoSuchDocumentError";
            json["message"] = this.message;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}
