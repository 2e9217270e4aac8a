/*
 * Serialisable object with no fields: it writes only its $classname tag after the base output and
 * leaves reading to the base class.
 */
namespace EvneDor.MiderelTrollRace2.MysteryBox {
    public class MysteryBoxPrize : SelnoRelObject {
        public MysteryBoxPrize() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
