/*
 * Response holding an array of FriendRunCounter values under the key Counters, rebuilt on read
 * before the base class reads its own members.
 */
namespace EvneDor.MiderelTrollRace2.LeaderboardOverride {
    public class GetFriendRaceCountsResponse : SelnoRelResponse {
        public EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter[] Counters;

        public GetFriendRaceCountsResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse";
            json["Counters"] = this.Counters;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The list arrives as List<object>; it is copied to an object array, and each element
            // is converted to FriendRunCounter by EvneDorTools.ConvertArray.
            this.Counters = EvneDorTools.ConvertArray<EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "Counters")));
            base.Deserialise(json);
        }
    }
}
