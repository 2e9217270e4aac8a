/*
 * Reward package that derives straight from StoreRewardPackage rather than GenericUpgrade, so it
 * carries no Level, only the base reward members and its name.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class ScoreMultiplierBooster : EvneDor.Store.Core.StoreRewardPackage {
        public ScoreMultiplierBooster() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // Any "$classname" written by the base is replaced by this one.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierBooster";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
