/*
 * Reward package with no fields of its own; its entries hold the base reward members and this
 * class name.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class GenericRewardPackage : EvneDor.Store.Core.StoreRewardPackage {
        public GenericRewardPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // Any "$classname" the base wrote is replaced, because this assignment comes after the
            // base call.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.GenericRewardPackage";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
