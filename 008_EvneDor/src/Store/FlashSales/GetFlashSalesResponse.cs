/*
 * Defines a response holding one array of FlashSaleGroup. It sets $classname after the base
 * members and reads the array before base deserialisation.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.FlashSales
{
    public class GetFlashSalesResponse : SelnoRelResponse { 
        public FlashSaleGroup[] FlashSaleGroups;

        public GetFlashSalesResponse()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.FlashSales.GetFlashSalesResponse"; 
            json["FlashSaleGroups"] = this.FlashSaleGroups;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The list under FlashSaleGroups becomes an object array, and ConvertArray then turns
            // it into a FlashSaleGroup array.
            this.FlashSaleGroups = EvneDorTools.ConvertArray<FlashSaleGroup>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FlashSaleGroups")));    
            base.Deserialise(json);
        }
    }
}
