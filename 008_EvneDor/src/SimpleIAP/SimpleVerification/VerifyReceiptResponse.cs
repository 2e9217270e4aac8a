/*
 * Response with no fields of its own; only the base response members and this class name are
 * written and read.
 */
namespace EvneDor.SimpleIAP.SimpleVerification {
    public class VerifyReceiptResponse : SelnoRelResponse {
        public VerifyReceiptResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This follows the base call, so it replaces the base's "$classname".
            json["$classname"] = @"EvneDor.SimpleIAP.SimpleVerification.VerifyReceiptResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
