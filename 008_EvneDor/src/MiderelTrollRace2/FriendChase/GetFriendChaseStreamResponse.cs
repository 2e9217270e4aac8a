/*
 * Response type with no fields of its own; serialising stamps its $classname on top of the base
 * members, and deserialising passes the dictionary straight to the base.
 */
namespace EvneDor.MiderelTrollRace2.FriendChase {
    public class GetFriendChaseStreamResponse : SelnoRelResponse {
        public GetFriendChaseStreamResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStreamResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
