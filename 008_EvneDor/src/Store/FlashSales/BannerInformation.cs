/*
 * Holds a banner's message text and media URL, and maps both to and from a dictionary. It sets
 * $classname after the base members and reads its fields before base deserialisation; FlashSale
 * holds one as BannerInfo.
 */
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.Client;
using EvneDor.Store.FlashSales;
using EvneDor.Store.Cache;

namespace EvneDor.Store.FlashSales
{
    public class BannerInformation : SelnoRelObject { 
        public string Message;
        public string MediaURL;

        public BannerInformation()
            : base()
        {
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Store.FlashSales.BannerInformation"; 
            json["Message"] = this.Message;
            json["MediaURL"] = this.MediaURL;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Both values are read as strings under the same keys they are written with.
            this.Message = SafeDeserialisation.GetValueOrDefault<string>(json, "Message");
            this.MediaURL = SafeDeserialisation.GetValueOrDefault<string>(json, "MediaURL");
            base.Deserialise(json);
        }
    }
}
