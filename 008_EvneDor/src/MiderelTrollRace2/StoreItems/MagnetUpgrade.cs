/*
 * Upgrade whose data is just GenericUpgrade's Level; only the class name it writes sets it apart.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class MagnetUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public MagnetUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // Because this runs after the base call, this name replaces "GenericUpgrade" in the
            // dictionary.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.MagnetUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
