/*
 * Defines a request with no fields of its own and a response holding two integer version numbers,
 * each converting itself to and from a string-keyed dictionary. Serialising calls the base first
 * and then sets $classname, so the name written here replaces anything the base put under that
 * key. Deserialising fills this class's fields before passing the dictionary to the base.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Cache
{
    public class GetStoreDataVersion : FuzzNetRequest { 
        public GetStoreDataVersion()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Cache.GetStoreDataVersion"; 
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            base.Deserialise(json);
        }
    }

    public class GetStoreDataVersionResponse : SelnoRelResponse { 
        public int RevisionNumber;
        public int CriticalVersion;

        public GetStoreDataVersionResponse()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Cache.GetStoreDataVersionResponse"; 
            json["RevisionNumber"] = this.RevisionNumber;
            json["CriticalVersion"] = this.CriticalVersion;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Each number is read as a long and narrowed to int; under C#'s default unchecked
            // cast, a value beyond int range wraps instead of throwing.
            this.RevisionNumber = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "RevisionNumber");
            this.CriticalVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "CriticalVersion");
            base.Deserialise(json);
        }
    }
}
