/*
 * Leaderboard entry with an added medal type. The base writes User, Score, IsMe and its own
 * $classname, then this override replaces $classname and adds MedalType. On read, MedalType is
 * taken first and the base reads the rest.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class DecoratedLeaderboardEntry : EvneDor.Leaderboards.Standard.LeaderboardEntry {
        public string MedalType;

        public DecoratedLeaderboardEntry() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry";
            json["MedalType"] = this.MedalType;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.MedalType = SafeDeserialisation.GetValueOrDefault<string>(json, "MedalType");
            base.Deserialise(json);
        }
    }
}
