/*
 * Reward package that adds a Count to the base package's members and writes it under its own class
 * name in a string-keyed dictionary, then reads it back.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class BoostStartRewardPackage : EvneDor.Store.Core.StoreRewardPackage {
        public int Count;

        public BoostStartRewardPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.BoostStartRewardPackage";
            json["Count"] = this.Count;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Count is read as a long and narrowed to int; in an unchecked context, 4294967298
            // comes back as 2.
            this.Count = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Count");
            base.Deserialise(json);
        }
    }
}
