/*
 * Carries an item id and name, and maps them to and from a dictionary; StoreItem derives from it
 * and also writes and reads these two keys itself.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class ClientStoreItem : EvneDorSerialisable { 
        public int ItemId;
        public string Name;

        public ClientStoreItem()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.ClientStoreItem"; 
            json["ItemId"] = this.ItemId;
            json["Name"] = this.Name;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The id is read as a long and narrowed to int, so an out-of-range value wraps under
            // the default unchecked cast.
            this.ItemId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "ItemId");
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            base.Deserialise(json);
        }
    }
}
