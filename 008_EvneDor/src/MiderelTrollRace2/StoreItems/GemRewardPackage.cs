/*
 * Reward package that carries a Gems amount, mirroring GemPackage on the reward side of the store
 * base classes.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class GemRewardPackage : EvneDor.Store.Core.StoreRewardPackage {
        public int Gems;

        public GemRewardPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage";
            json["Gems"] = this.Gems;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The value is read as a long and truncated to int; large stored values wrap rather
            // than raising an error at this cast.
            this.Gems = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Gems");
            base.Deserialise(json);
        }
    }
}
