/*
 * Response with no members of its own; SerialiseMembers lets the base write first and then sets
 * this type's $classname, and Deserialise defers entirely to the base.
 */
namespace EvneDor.Leaderboards.Ranked {
    public class GetRanksListResponse : SelnoRelResponse {
        public GetRanksListResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Leaderboards.Ranked.GetRanksListResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
