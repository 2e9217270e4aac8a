/*
 * Response with no members of its own; it only stamps its $classname on top of the base output and
 * lets the base read the incoming dictionary.
 */
namespace EvneDor.Localisation.Core {
    public class GetLocalisedStringsResponse : SelnoRelResponse {
        public GetLocalisedStringsResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Localisation.Core.GetLocalisedStringsResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
