/*
 * Defines a store-front request with one boolean flag and a response holding an array of
 * StoreFront objects. Both set $classname after base serialisation, and both read their own fields
 * before base deserialisation.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class GetStoreFronts : FuzzNetRequest { 
        public bool ExcludeDoNotMigrate;

        public GetStoreFronts()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.GetStoreFronts"; 
            // The flag goes out as a plain boolean under a key of the same name, and Deserialise
            // reads it back from that key.
            json["ExcludeDoNotMigrate"] = this.ExcludeDoNotMigrate;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            this.ExcludeDoNotMigrate = SafeDeserialisation.GetValueOrDefault<bool>(json, "ExcludeDoNotMigrate");
            base.Deserialise(json);
        }
    }

    public class GetStoreFrontsResponse : SelnoRelResponse { 
        public StoreFront[] StoreFronts;

        public GetStoreFrontsResponse()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.GetStoreFrontsResponse"; 
            json["StoreFronts"] = this.StoreFronts;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The list is first made into an object array and then turned into a StoreFront array
            // by ConvertArray; when serialising, the typed array itself is stored in the
            // dictionary.
            this.StoreFronts = EvneDorTools.ConvertArray<StoreFront>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "StoreFronts")));    
            base.Deserialise(json);
        }
    }
}
