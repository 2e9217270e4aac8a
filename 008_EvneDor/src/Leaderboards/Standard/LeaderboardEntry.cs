/*
 * One row of a standard leaderboard: a user, a score and a flag marking the local player.
 * Serialising writes the base members, then this type's $classname, then the three fields.
 * Deserialising reads the fields first and calls the base last.
 */
namespace EvneDor.Leaderboards.Standard {
    public class LeaderboardEntry : SelnoRelObject {
        public EvneDor.UserAccount.Common.BasicSocialUserInformation User;
        public int Score;
        public bool IsMe;

        public LeaderboardEntry() {}

        /// <summary>
        /// Returns null when User is unset, so callers can read the image without first checking
        /// User.
        /// </summary>
        public UnityEngine.Texture2D Image {
            get { return this.User != null ? this.User.Image : null; }
        }

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Leaderboards.Standard.LeaderboardEntry";
            json["User"] = this.User;
            json["Score"] = this.Score;
            json["IsMe"] = this.IsMe;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.User = (EvneDor.UserAccount.Common.BasicSocialUserInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "User"));
            // Numbers are read as long and narrowed with an int cast, so a score outside the int
            // range cannot be held.
            this.Score = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Score");
            this.IsMe = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsMe");
            base.Deserialise(json);
        }
    }
}
