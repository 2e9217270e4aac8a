/*
 * Response that carries just a TimeStamp and a VariationName, the same first two fields as
 * GetStaticDataResponse but without its Data dictionary.
 */
namespace EvneDor.StaticDataAPI.Core {
    public class GetStaticDataTimeStampResponse : SelnoRelResponse {
        public long TimeStamp;
        public string VariationName;

        public GetStaticDataTimeStampResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampResponse";
            // TimeStamp is written as a long, and VariationName is written as given, including
            // null.
            json["TimeStamp"] = this.TimeStamp;
            json["VariationName"] = this.VariationName;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Both fields are read by the same keys that GetStaticDataResponse uses, before the
            // base response members are read.
            this.TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
            this.VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");
            base.Deserialise(json);
        }
    }
}
