/*
 * Holds a dictionary of items and an array of prices, and maps both to and from a string-keyed
 * dictionary tagged with $classname after the base members are written.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Client
{
    public class ClientStoreContainer : SelnoRelObject { 
        public Dictionary<string, object> Items;
        public EvneDorSerialisable[] Prices;

        public ClientStoreContainer()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Client.ClientStoreContainer"; 
            json["Items"] = this.Items;
            json["Prices"] = this.Prices;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            this.Items = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "Items"));
            // Prices go through the full serialiser bridge with EvneDorSerialisable as the target
            // type, and the result is then converted to a typed array; Items is converted
            // separately as a dictionary.
            var PricesObj = SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDorSerialisable), SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Prices"));    
            this.Prices = EvneDorTools.ConvertArray<EvneDorSerialisable>(PricesObj);       
            base.Deserialise(json);
        }
    }
}
