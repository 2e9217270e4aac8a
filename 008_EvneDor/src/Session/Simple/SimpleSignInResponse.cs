/*
 * Session-derived response that adds a NewIdentifier string, so it derives from SelnoRelSession
 * rather than from SelnoRelResponse like the other responses.
 */
namespace EvneDor.Session.Simple {
    public class SimpleSignInResponse : EvneDor.SelnoRelSession {
        public string NewIdentifier;

        public SimpleSignInResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Session.Simple.SimpleSignInResponse";
            // NewIdentifier is written after the base members and the class name, and a null value
            // is stored as null.
            json["NewIdentifier"] = this.NewIdentifier;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The new identifier is read before base.Deserialise fills the session members.
            this.NewIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "NewIdentifier");
            base.Deserialise(json);
        }
    }
}
