/*
 * Request that names a leaderboard by key and says whether to include the local player. Both
 * fields go out under their own names and are read back before base.Deserialise runs.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class GetFriendsLeaderboard : FuzzNetRequest {
        public string LeaderboardKey;
        public bool IncludeMe;

        public GetFriendsLeaderboard() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendsLeaderboard";
            json["LeaderboardKey"] = this.LeaderboardKey;
            json["IncludeMe"] = this.IncludeMe;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardKey");
            this.IncludeMe = SafeDeserialisation.GetValueOrDefault<bool>(json, "IncludeMe");
            base.Deserialise(json);
        }
    }
}
