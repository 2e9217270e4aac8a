/*
 * Describes a store front by id, name, meta tag and an array of StoreItem, and maps these to and
 * from a dictionary. Items is rebuilt through the serialiser bridge rather than a plain array
 * conversion.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class StoreFront : SelnoRelObject { 
        public int StoreFrontId;
        public string Name;
        public StoreItem[] Items;
        public string MetaTag;

        public StoreFront()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.StoreFront"; 
            json["StoreFrontId"] = this.StoreFrontId;
            json["Name"] = this.Name;
            json["Items"] = this.Items;
            json["MetaTag"] = this.MetaTag;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The id arrives as a long and is narrowed to int; values beyond int range wrap under
            // the default unchecked cast.
            this.StoreFrontId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "StoreFrontId");
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            // The bridge is given typeof(StoreItem) as the target type, and its result is then
            // converted to a typed StoreItem array.
            var ItemsObj = SelnoRelFullSerialiserBridge.Deserialise(typeof(StoreItem), SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Items"));    
            this.Items = EvneDorTools.ConvertArray<StoreItem>(ItemsObj);       
            this.MetaTag = SafeDeserialisation.GetValueOrDefault<string>(json, "MetaTag");
            base.Deserialise(json);
        }
    }
}
