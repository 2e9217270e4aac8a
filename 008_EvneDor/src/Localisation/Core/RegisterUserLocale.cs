/*
 * Request that sends the user's language code and time-zone offset. Both fields are written under
 * their own names after the base members and read back before base.Deserialise runs.
 */
namespace EvneDor.Localisation.Core {
    public class RegisterUserLocale : FuzzNetRequest {
        public string LanguageCode;
        /// <summary>
        /// Kept as a 64-bit value both in memory and in the dictionary, so no narrowing happens on
        /// read.
        /// </summary>
        public long TimeZoneOffset;

        public RegisterUserLocale() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Localisation.Core.RegisterUserLocale";
            json["LanguageCode"] = this.LanguageCode;
            json["TimeZoneOffset"] = this.TimeZoneOffset;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.LanguageCode = SafeDeserialisation.GetValueOrDefault<string>(json, "LanguageCode");
            this.TimeZoneOffset = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeZoneOffset");
            base.Deserialise(json);
        }
    }
}
