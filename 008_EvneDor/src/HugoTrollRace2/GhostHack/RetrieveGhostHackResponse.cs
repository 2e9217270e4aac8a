namespace EvneDor.HugoTrollRace2.GhostHack {
    public class RetrieveGhostHackResponse : SelnoRelResponse {
        public RetrieveGhostHackResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.GhostHack.RetrieveGhostHackResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
