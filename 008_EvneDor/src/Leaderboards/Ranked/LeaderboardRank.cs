/*
 * Plain serialisable object with no fields of its own: it tags the output with its own $classname
 * and leaves every other key to the base class.
 */
namespace EvneDor.Leaderboards.Ranked {
    public class LeaderboardRank : SelnoRelObject {
        public LeaderboardRank() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Leaderboards.Ranked.LeaderboardRank";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
