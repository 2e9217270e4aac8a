/*
 * Reward package that carries a Coins amount and has the same shape as CoinPackage, but it derives
 * from the reward base rather than the cost base.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class CoinRewardPackage : EvneDor.Store.Core.StoreRewardPackage {
        public int Coins;

        public CoinRewardPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage";
            json["Coins"] = this.Coins;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Coins is narrowed from long to int; an out-of-range stored value wraps instead of
            // failing here.
            this.Coins = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Coins");
            base.Deserialise(json);
        }
    }
}
