namespace EvneDor.HugoTrollRace2.FriendChase {
    public class GetFriendChaseStreamResponse : SelnoRelResponse {
        public GetFriendChaseStreamResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.FriendChase.GetFriendChaseStreamResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
