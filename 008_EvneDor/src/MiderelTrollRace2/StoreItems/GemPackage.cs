/*
 * Cost package that adds a Gems amount to the base cost members and stores it under the key "Gems"
 * next to its class name.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class GemPackage : EvneDor.Store.Core.StoreCostPackage {
        public int Gems;

        public GemPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.GemPackage";
            json["Gems"] = this.Gems;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Gems is fetched as a long and cast to int; in an unchecked context, 4294967297 would
            // become 1.
            this.Gems = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Gems");
            base.Deserialise(json);
        }
    }
}
