/*
 * Request that submits a score to the leaderboard named by LeaderboardKey. Both fields are written
 * after the base members and read back before the base class.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class SubmitScore : FuzzNetRequest {
        public string LeaderboardKey;
        public int Score;

        public SubmitScore() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore";
            json["LeaderboardKey"] = this.LeaderboardKey;
            json["Score"] = this.Score;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
            // Read as long and narrowed to int, so a score outside the int range cannot be held.
            this.Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
            base.Deserialise(json);
        }
    }
}
