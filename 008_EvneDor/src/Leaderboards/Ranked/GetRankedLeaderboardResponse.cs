/*
 * Response type with no fields of its own: serialising adds only its $classname tag after the base
 * members, and deserialising hands the whole dictionary to the base class.
 */
namespace EvneDor.Leaderboards.Ranked {
    public class GetRankedLeaderboardResponse : SelnoRelResponse {
        public GetRankedLeaderboardResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
