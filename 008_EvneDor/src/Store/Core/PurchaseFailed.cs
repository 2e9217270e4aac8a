/*
 * Defines an error type that adds only its own $classname and an explicit copy of the inherited
 * message field, in both directions.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.Core
{
    public class PurchaseFailed : FuzzNetError { 
        public PurchaseFailed()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.Core.PurchaseFailed"; 
            json["message"] = this.message;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The message is assigned before base.Deserialise runs, so any value the base reads
            // into the same field replaces it.
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}
