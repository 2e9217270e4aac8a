/*
 * Global bulletin for a sale: a time window, the old cost packages and a reward item. Serialising
 * writes the base members, this type's $classname and then the three fields. Deserialising reads
 * the three fields and calls the base last.
 */
namespace EvneDor.MiderelTrollRace2.GameBulletins {
    public class SalesBulletin : EvneDor.Bulletin.Core.GlobalBulletin {
        public int TimeWindow;
        public EvneDor.Store.Core.StoreCostPackage[] OldCosts;
        public EvneDor.Store.Core.StoreItem RewardItem;

        public SalesBulletin() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin";
            json["TimeWindow"] = this.TimeWindow;
            json["OldCosts"] = this.OldCosts;
            json["RewardItem"] = this.RewardItem;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Read as long and narrowed to int, so a value outside the int range cannot be held.
            this.TimeWindow = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "TimeWindow");
            // The list arrives as List<object>, is copied to an object array, and each element is
            // converted to StoreCostPackage by EvneDorTools.ConvertArray.
            this.OldCosts = EvneDorTools.ConvertArray<EvneDor.Store.Core.StoreCostPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "OldCosts")));
            // Unlike the array above, the reward item is built through
            // SelnoRelFullSerialiserBridge with StoreItem given as the target type.
            this.RewardItem = (EvneDor.Store.Core.StoreItem)EvneDor.SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.Store.Core.StoreItem), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "RewardItem"));
            base.Deserialise(json);
        }
    }
}
