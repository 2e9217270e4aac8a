/*
 * Serves as a restriction type with no fields of its own, held in FlashSale.Restrictions.
 * Serialising only adds its $classname after the base members, and deserialising hands the
 * dictionary straight to the base.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.FlashSales
{
    public class FlashSalesRestriction : SelnoRelObject { 
        public FlashSalesRestriction()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.FlashSales.FlashSalesRestriction"; 
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            base.Deserialise(json);
        }
    }
}
