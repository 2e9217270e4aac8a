/*
 * Groups flash sales under an id, priority and name, and maps them to and from a dictionary.
 * GetFlashSalesResponse holds an array of these groups, and each group holds an array of
 * FlashSale.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.FlashSales
{
    public class FlashSaleGroup : SelnoRelObject { 
        public int FlashSaleGroupId;
        public int Priority;
        public string Name;
        public FlashSale[] Sales;

        public FlashSaleGroup()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.FlashSales.FlashSaleGroup"; 
            json["FlashSaleGroupId"] = this.FlashSaleGroupId;
            json["Priority"] = this.Priority;
            json["Name"] = this.Name;
            json["Sales"] = this.Sales;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            this.FlashSaleGroupId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "FlashSaleGroupId");
            this.Priority = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Priority");
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            // Sales is read as a list, made into an object array and converted to a FlashSale
            // array; the id and priority above are read as long and narrowed to int.
            this.Sales = EvneDorTools.ConvertArray<FlashSale>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Sales")));    
            base.Deserialise(json);
        }
    }
}
