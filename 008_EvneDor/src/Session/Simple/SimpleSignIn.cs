/*
 * Request that carries an identifier string and a flag saying whether that identifier is being
 * used for the first time, written and read by name.
 */
namespace EvneDor.Session.Simple {
    public class SimpleSignIn : FuzzNetRequest {
        public string Identifier;
        public bool IsFirstUseOfIdentifier;

        public SimpleSignIn() {}

        /// <summary>
        /// This constructor sets only Identifier, so IsFirstUseOfIdentifier keeps the bool default
        /// of false unless it is set afterwards.
        /// </summary>
        public SimpleSignIn(string anonymousIdentifier) {
            this.Identifier = anonymousIdentifier;
        }

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Session.Simple.SimpleSignIn";
            json["Identifier"] = this.Identifier;
            // The flag is written as a bool value, with no conversion to a number or a string.
            json["IsFirstUseOfIdentifier"] = this.IsFirstUseOfIdentifier;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
            // The flag is read back with GetValueOrDefault<bool>, which matches the bool written
            // above.
            this.IsFirstUseOfIdentifier = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsFirstUseOfIdentifier");
            base.Deserialise(json);
        }
    }
}
