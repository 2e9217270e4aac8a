/*
 * Response type with no fields of its own: serialising adds only its $classname after the base
 * members, and deserialising hands everything to the base class.
 */
namespace EvneDor.MiderelTrollRace2.FriendChallenge {
    public class GetFriendChallengesResponse : SelnoRelResponse {
        public GetFriendChallengesResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallengesResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
