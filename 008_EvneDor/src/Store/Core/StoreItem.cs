/*
 * Extends ClientStoreItem with enabled and consumable flags, two cost arrays, rewards, a meta tag
 * and discount data. Serialising runs ClientStoreItem first, then overwrites $classname with this
 * type's name and adds its own keys. Deserialising reads every key, including the inherited ones,
 * before calling the base.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class StoreItem : ClientStoreItem { 
        public bool ItemEnabled;
        public bool Consumable;
        public StoreCostPackage[] Costs;
        public StoreCostPackage[] CostsAlt;
        public StoreRewardPackage[] Rewards;
        public string MetaTag;
        public bool IsDiscounted;
        public float DiscountValue;

        public StoreItem()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.StoreItem"; 
            json["ItemEnabled"] = this.ItemEnabled;
            json["Consumable"] = this.Consumable;
            json["Costs"] = this.Costs;
            json["CostsAlt"] = this.CostsAlt;
            json["Rewards"] = this.Rewards;
            json["MetaTag"] = this.MetaTag;
            json["IsDiscounted"] = this.IsDiscounted;
            json["DiscountValue"] = this.DiscountValue;
            // ItemId and Name belong to ClientStoreItem, whose SerialiseMembers has already
            // written them; writing them again here stores the same values.
            json["ItemId"] = this.ItemId;
            json["Name"] = this.Name;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            this.ItemEnabled = SafeDeserialisation.GetValueOrDefault<bool>(json, "ItemEnabled");
            this.Consumable = SafeDeserialisation.GetValueOrDefault<bool>(json, "Consumable");
            // Costs and CostsAlt are decoded the same way into separate StoreCostPackage arrays,
            // each list becoming an object array before ConvertArray types it.
            this.Costs = EvneDorTools.ConvertArray<StoreCostPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Costs")));    
            this.CostsAlt = EvneDorTools.ConvertArray<StoreCostPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "CostsAlt")));    
            this.Rewards = EvneDorTools.ConvertArray<StoreRewardPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Rewards")));    
            this.MetaTag = SafeDeserialisation.GetValueOrDefault<string>(json, "MetaTag");
            this.IsDiscounted = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsDiscounted");
            // DiscountValue is requested as a float, while the integer fields are requested as
            // long and narrowed.
            this.DiscountValue = SafeDeserialisation.GetValueOrDefault<float>(json, "DiscountValue");
            this.ItemId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "ItemId");
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            // ClientStoreItem.Deserialise then reads ItemId and Name from the same dictionary
            // again, replacing the values set just above with identical ones.
            base.Deserialise(json);
        }
    }
}
