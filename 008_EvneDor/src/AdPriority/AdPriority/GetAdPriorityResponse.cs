using EvneDor.MiniJSON;
using System;
using System.Collections.Generic;
using FuzzyFullInspector;

namespace EvneDor.AdPriority.AdPriority{
    /// <summary>
    /// 
    /// Response for FuzzyAds Project
    /// @generated
    /// </summary>
    public class GetAdPriorityResponse : SelnoRelResponse{
    	public int DataVersion = -1;
        public string[] AllProviders = new string[0];
        public AdSector[] Sectors = new AdSector[0];
        public int VideoReward = 0;
        public string AdFlags;
        public ProviderTier[] ProviderTiers;

        public GetAdPriorityResponse()
            : base(){
    
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.AdPriority.AdPriority.GetAdPriorityResponse";
            json["DataVersion"] = DataVersion;
            json["AllProviders"] = AllProviders;
            json["Sectors"] = Sectors;
            json["VideoReward"] = VideoReward;
            json["AdFlags"] = AdFlags;
            json["ProviderTiers"] = ProviderTiers;
        }

        public override void Deserialise(Dictionary<string,object> json){

            DataVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DataVersion");
            AllProviders = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json,"AllProviders")));
            Sectors = EvneDorTools.ConvertArray<AdSector>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json,"Sectors")));
            VideoReward = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "VideoReward");
            AdFlags = SafeDeserialisation.GetValueOrDefault<string>(json, "AdFlags");
            ProviderTiers = EvneDorTools.ConvertArray<ProviderTier>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json,"ProviderTiers")));

             base.Deserialise(json);
        }
        
        public int GetProviderTier(String lProvider)
        {
            if (ProviderTiers != null)
            {
                for (var i = 0; i < ProviderTiers.Length; i++)
                {
                    if (ProviderTiers[i].provider.Equals(lProvider, StringComparison.OrdinalIgnoreCase))
                    {
                        return ProviderTiers[i].tier;
                    }
                }
            }
            return 1;
        }
    }
}
