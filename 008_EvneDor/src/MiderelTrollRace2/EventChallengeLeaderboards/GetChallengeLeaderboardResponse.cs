/*
 * Response type with no fields of its own; serialising sets its $classname after the base members,
 * and deserialising defers the whole dictionary to the base class.
 */
namespace EvneDor.MiderelTrollRace2.EventChallengeLeaderboards {
    public class GetChallengeLeaderboardResponse : SelnoRelResponse {
        public GetChallengeLeaderboardResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboardResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
