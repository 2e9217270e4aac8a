/*
 * Reward package with an integer Level, and the base of the upgrade types that add nothing but
 * their class name and inherit Level from here.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class GenericUpgrade : EvneDor.Store.Core.StoreRewardPackage {
        public int Level;

        public GenericUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // Subclasses call this method first and then write their own name, so this value
            // survives only for a plain GenericUpgrade.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade";
            json["Level"] = this.Level;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Level is read as a long and narrowed to int; 4294967299 would wrap to 3 under an
            // unchecked cast.
            this.Level = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Level");
            base.Deserialise(json);
        }
    }
}
