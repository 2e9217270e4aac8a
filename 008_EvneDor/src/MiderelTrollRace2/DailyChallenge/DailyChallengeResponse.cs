/*
 * Response type with no fields of its own: serialising adds only its $classname after the base
 * members, and deserialising passes the dictionary straight to the base class.
 */
namespace EvneDor.MiderelTrollRace2.DailyChallenge {
    public class DailyChallengeResponse : SelnoRelResponse {
        public DailyChallengeResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
