/*
 * Reward package that points to something else by two strings, ItemRef and StoreRef, both written
 * and read as plain string values.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class ItemReferenceReward : EvneDor.Store.Core.StoreRewardPackage {
        public string ItemRef;
        public string StoreRef;

        public ItemReferenceReward() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward";
            // Both refs are stored as given, including null, with no check here that they name
            // anything.
            json["ItemRef"] = this.ItemRef;
            json["StoreRef"] = this.StoreRef;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Each ref is read independently by key, so one can be present and the other absent.
            this.ItemRef = SafeDeserialisation.GetValueOrDefault<string>(json, "ItemRef");
            this.StoreRef = SafeDeserialisation.GetValueOrDefault<string>(json, "StoreRef");
            base.Deserialise(json);
        }
    }
}
