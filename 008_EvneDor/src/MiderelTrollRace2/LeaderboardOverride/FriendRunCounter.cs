/*
 * Pairs a user with a count. Both are written after the base members and read back before the base
 * class runs. The user is rebuilt from its nested dictionary, and the count is narrowed from long.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class FriendRunCounter : SelnoRelObject {
        public EvneDor.UserAccount.Common.BasicSocialUserInformation User;
        public int Count;

        public FriendRunCounter() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter";
            json["User"] = this.User;
            json["Count"] = this.Count;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.User = (EvneDor.UserAccount.Common.BasicSocialUserInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "User"));
            // Read as long and narrowed with an int cast, so a count beyond the int range cannot
            // be held.
            this.Count = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Count");
            base.Deserialise(json);
        }
    }
}
