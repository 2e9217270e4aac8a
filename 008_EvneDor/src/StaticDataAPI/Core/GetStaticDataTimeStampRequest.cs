/*
 * Request with the same DocumentName field as GetStaticDataRequest; the two are told apart only by
 * the class name each one writes.
 */
namespace EvneDor.StaticDataAPI.Core {
    public class GetStaticDataTimeStampRequest : FuzzNetRequest {
        public string DocumentName;

        public GetStaticDataTimeStampRequest() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampRequest";
            // DocumentName is written as it is, with no check that it is non-empty.
            json["DocumentName"] = this.DocumentName;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // It is read under the same key that GetStaticDataRequest uses.
            this.DocumentName = SafeDeserialisation.GetValueOrDefault<string>(json, "DocumentName");
            base.Deserialise(json);
        }
    }
}
