/*
 * Upgrade type with no members beyond GenericUpgrade's Level; its serialised form differs only in
 * "$classname".
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class CoinMultiplerUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public CoinMultiplerUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This is set after the base call, so the class name spelled here is the one that ends
            // up in the dictionary.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.CoinMultiplerUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
