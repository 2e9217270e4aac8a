/*
 * Response holding a list of leaderboard entries, written under the key Entries and read back into
 * a typed array before the base class reads its own members.
 */
namespace EvneDor.Leaderboards.Standard {
    public class GetLeaderboardResponse : SelnoRelResponse {
        public EvneDor.Leaderboards.Standard.LeaderboardEntry[] Entries;

        public GetLeaderboardResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Leaderboards.Standard.GetLeaderboardResponse";
            json["Entries"] = this.Entries;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The value arrives as a List<object>; it is turned into an object array and each
            // element converted to LeaderboardEntry by EvneDorTools.ConvertArray.
            this.Entries = EvneDorTools.ConvertArray<EvneDor.Leaderboards.Standard.LeaderboardEntry>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "Entries")));
            base.Deserialise(json);
        }
    }
}
