/*
 * Response type with no fields of its own; serialising adds only its $classname after the base
 * members, and deserialising passes everything straight to the base.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class WeeklyRankedLeaderboardResponse : SelnoRelResponse {
        public WeeklyRankedLeaderboardResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
