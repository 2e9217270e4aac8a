/*
 * Response type with no fields of its own; serialising sets its $classname on top of the base
 * members, and deserialising hands the dictionary to the base class.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class GetLastWeeksLeaderboardRankResponse : SelnoRelResponse {
        public GetLastWeeksLeaderboardRankResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
