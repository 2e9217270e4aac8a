/*
 * Response type with no fields of its own; it stamps its $classname over the base output, and its
 * Deserialise only calls the base.
 */
namespace EvneDor.MiderelTrollRace2.MysteryBox {
    public class MysteryBoxResponse : SelnoRelResponse {
        public MysteryBoxResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
