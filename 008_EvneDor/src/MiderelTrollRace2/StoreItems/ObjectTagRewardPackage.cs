/*
 * Reward package that carries one string Tag, stored under the key "Tag" beside the base reward
 * members and its class name.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class ObjectTagRewardPackage : EvneDor.Store.Core.StoreRewardPackage {
        public string Tag;

        public ObjectTagRewardPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage";
            json["Tag"] = this.Tag;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Tag is read as a string; whatever the lookup yields, null included, is assigned
            // without any check here.
            this.Tag = SafeDeserialisation.GetValueOrDefault<string>(json, "Tag");
            base.Deserialise(json);
        }
    }
}
