/*
 * Upgrade with no fields of its own: Level comes from GenericUpgrade, and only the class name this
 * type writes is different.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class BoostStartUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public BoostStartUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This runs after base.SerialiseMembers, so the dictionary indexer replaces the
            // "$classname" that GenericUpgrade wrote.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.BoostStartUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
