/*
 * Response holding one long Timestamp. It is written after the SelnoRelResponse base members and
 * read back before the base deserialises.
 */
namespace EvneDor.CloudDocument.Core {
    public class TimestampResponse : SelnoRelResponse {
        public long Timestamp;

        public TimestampResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.TimestampResponse";
            json["Timestamp"] = this.Timestamp;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Kept as long on both sides, with no narrowing cast as DataStructureVersion has.
            this.Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            base.Deserialise(json);
        }
    }
}
