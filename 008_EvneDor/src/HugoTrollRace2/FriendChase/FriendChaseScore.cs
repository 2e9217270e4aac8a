namespace EvneDor.HugoTrollRace2.FriendChase {
    public class FriendChaseScore : SelnoRelObject {
        public FriendChaseScore() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.FriendChase.FriendChaseScore";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
