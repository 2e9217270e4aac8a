/*
 * Serves as a base cost type with no fields of its own. It only sets $classname after the base
 * members, a key that subclasses such as InAppPurchaseCost then overwrite, and it leaves
 * deserialisation to the base.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class StoreCostPackage : SelnoRelObject { 
        public StoreCostPackage()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.StoreCostPackage"; 
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            base.Deserialise(json);
        }
    }
}
