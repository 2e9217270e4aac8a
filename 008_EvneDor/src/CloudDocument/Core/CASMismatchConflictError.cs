/*
 * Converts a document conflict error to and from the serialiser's dictionary form.
 * SerialiseMembers writes the base fields first and then its own. Deserialise reads its own fields
 * first and then hands the same json to the base.
 */
namespace EvneDor.CloudDocument.Core {
    public class CASMismatchConflictError : DocumentConflictError {
        public CASMismatchConflictError() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // The base runs first, so this value replaces the $classname that
            // DocumentConflictError wrote and marks the json as this subtype.
            json["$classname"] = @"EvneDor.CloudDocument.Core.CASMismatchConflictError";
            json["Document"] = this.Document;
            json["message"] = this.message;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Document = (EvneDor.CloudDocument.Core.CloudDocument)EvneDor.SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.CloudDocument.Core.CloudDocument), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "Document"));
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}
