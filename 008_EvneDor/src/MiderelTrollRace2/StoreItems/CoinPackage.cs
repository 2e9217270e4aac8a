/*
 * Cost package that adds a Coins amount to the base cost members and writes and reads it by name
 * in a string-keyed dictionary.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class CoinPackage : EvneDor.Store.Core.StoreCostPackage {
        public int Coins;

        public CoinPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.CoinPackage";
            json["Coins"] = this.Coins;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The value is read as a long and cast to int, so a value beyond int range wraps, for
            // example 2147483648 becomes -2147483648.
            this.Coins = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Coins");
            base.Deserialise(json);
        }
    }
}
