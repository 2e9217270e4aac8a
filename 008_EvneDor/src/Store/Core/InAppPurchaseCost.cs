/*
 * Extends StoreCostPackage with three per-platform string fields and a non-consumable flag. All
 * four are written after the base members and read before base deserialisation.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class InAppPurchaseCost : StoreCostPackage { 
        public string iOS; 
        public string GooglePlay; 
        public string Amazon; 
        public bool IsNonConsumable;

        public InAppPurchaseCost()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            // Setting $classname after base.SerialiseMembers means this subtype's name replaces
            // the StoreCostPackage name that the base writes to the same key.
            json["$classname"] = "EvneDor.Store.Core.InAppPurchaseCost"; 
            json["iOS"] = this.iOS;
            json["GooglePlay"] = this.GooglePlay;
            json["Amazon"] = this.Amazon;
            json["IsNonConsumable"] = this.IsNonConsumable;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            this.iOS = SafeDeserialisation.GetValueOrDefault<string>(json, "iOS");
            this.GooglePlay = SafeDeserialisation.GetValueOrDefault<string>(json, "GooglePlay");
            this.Amazon = SafeDeserialisation.GetValueOrDefault<string>(json, "Amazon");
            this.IsNonConsumable = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsNonConsumable");
            base.Deserialise(json);
        }
    }
}
