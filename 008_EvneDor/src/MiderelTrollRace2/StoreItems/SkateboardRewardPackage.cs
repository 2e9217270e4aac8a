/*
 * Reward package with no fields, unlike SkateboardUpgrade, which carries a Level; only the base
 * members and this class name are written.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class SkateboardRewardPackage : EvneDor.Store.Core.StoreRewardPackage {
        public SkateboardRewardPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This replaces any base-written "$classname" because it follows the base call.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
