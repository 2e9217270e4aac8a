/*
 * Response that carries a static data document's TimeStamp, its VariationName and a Data
 * dictionary; it adds Data to the fields of GetStaticDataTimeStampResponse.
 */
namespace EvneDor.StaticDataAPI.Core {
    public class GetStaticDataResponse : SelnoRelResponse {
        public long TimeStamp;
        public string VariationName;
        public System.Collections.Generic.Dictionary<string, object> Data;

        public GetStaticDataResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.StaticDataAPI.Core.GetStaticDataResponse";
            json["TimeStamp"] = this.TimeStamp;
            json["VariationName"] = this.VariationName;
            // Data is put in as the same dictionary object, so its nested entries become part of
            // the outer dictionary's tree.
            json["Data"] = this.Data;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // TimeStamp is kept as a long with no narrowing.
            this.TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
            this.VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");
            // The Data entry is fetched as a dictionary and then passed through
            // EvneDorTools.ConvertDictionary before it is stored.
            this.Data = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "Data"));
            base.Deserialise(json);
        }
    }
}
