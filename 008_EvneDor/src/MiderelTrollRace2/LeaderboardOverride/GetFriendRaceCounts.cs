/*
 * Request with no fields of its own: serialising adds only its $classname after the base members,
 * and deserialising defers entirely to the base.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class GetFriendRaceCounts : FuzzNetRequest {
        public GetFriendRaceCounts() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCounts";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
