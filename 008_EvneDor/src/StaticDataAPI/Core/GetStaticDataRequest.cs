/*
 * Request that names a static data document through DocumentName, which is written and read by key
 * together with the base request members.
 */
namespace EvneDor.StaticDataAPI.Core {
    public class GetStaticDataRequest : FuzzNetRequest {
        public string DocumentName;

        public GetStaticDataRequest() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.StaticDataAPI.Core.GetStaticDataRequest";
            // DocumentName is stored as given, and a null value stays null.
            json["DocumentName"] = this.DocumentName;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // It is read before the base request members, and only by the key "DocumentName".
            this.DocumentName = SafeDeserialisation.GetValueOrDefault<string>(json, "DocumentName");
            base.Deserialise(json);
        }
    }
}
