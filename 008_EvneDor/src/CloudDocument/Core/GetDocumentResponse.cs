/*
 * Response returning one CloudDocument. Document is written out as the object itself and, when
 * read back, is rebuilt from a nested dictionary through SelnoRelFullSerialiserBridge.
 */
namespace EvneDor.CloudDocument.Core {
    public class GetDocumentResponse : SelnoRelResponse {
        public EvneDor.CloudDocument.Core.CloudDocument Document;

        public GetDocumentResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.GetDocumentResponse";
            // Stored here as the CloudDocument object itself, while Deserialise expects a
            // dictionary under this key.
            json["Document"] = this.Document;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Document = (EvneDor.CloudDocument.Core.CloudDocument)EvneDor.SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.CloudDocument.Core.CloudDocument), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "Document"));
            base.Deserialise(json);
        }
    }
}
