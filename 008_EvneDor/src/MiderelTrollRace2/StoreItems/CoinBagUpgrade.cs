/*
 * Upgrade that adds nothing to GenericUpgrade except its own class name, so its entries carry a
 * Level like every upgrade.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class CoinBagUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public CoinBagUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This overwrites the base's "$classname" because it comes after the base call.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.CoinBagUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
