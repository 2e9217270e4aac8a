/*
 * Response type with no fields of its own; serialising sets its $classname after the base members,
 * and deserialising passes everything to the base class.
 */
namespace EvneDor.MiderelTrollRace2.GhostHack {
    public class RetrieveGhostHackResponse : SelnoRelResponse {
        public RetrieveGhostHackResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHackResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
