/*
 * Response type with no fields of its own; it writes only the base response members and this class
 * name.
 */
namespace EvneDor.StaticDataAPI.Core {
    public class GetStaticDocumentResponse : SelnoRelResponse {
        public GetStaticDocumentResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // Set after the base call, this name replaces any "$classname" the base wrote.
            json["$classname"] = @"EvneDor.StaticDataAPI.Core.GetStaticDocumentResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
