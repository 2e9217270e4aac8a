using EvneDor.MiniJSON;
using System.Collections.Generic;
using FuzzyFullInspector;

namespace EvneDor.AdPriority.AdPriority{
    /// <summary>
    /// 
    /// Request for FuzzyAds Project
    /// 
    /// @generated
    /// </summary>
    public class GetAdPriority : FuzzNetRequest{
        public string Platform;
        public int DataVersion = -1;
    	public int UseVoidResponses = 1;

        public GetAdPriority(string platform){
    		Platform = platform;
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.AdPriority.AdPriority.GetAdPriority";
            json["Platform"] = Platform;
            json["DataVersion"] = DataVersion;
            json["UseVoidResponses"] = UseVoidResponses;
    	}

        public override void Deserialise(Dictionary<string,object> json){

            Platform = SafeDeserialisation.GetValueOrDefault<string>(json, "Platform");
            DataVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DataVersion");
            UseVoidResponses = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "UseVoidResponses");

             base.Deserialise(json);
        }


        
    }
}
