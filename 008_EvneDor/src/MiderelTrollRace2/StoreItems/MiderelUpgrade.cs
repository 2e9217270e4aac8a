/*
 * Upgrade that adds no members to GenericUpgrade, so it serialises a Level under its own class
 * name.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class MiderelUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public MiderelUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.MiderelUpgrade";
        }

        /// <summary>
        /// There are no fields to read here; Level is filled by GenericUpgrade.Deserialise.
        /// </summary>
        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
