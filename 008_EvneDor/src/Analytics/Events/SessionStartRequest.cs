using EvneDor.MiniJSON;
using System.Collections.Generic;
using FuzzyFullInspector;

namespace EvneDor.Analytics.Events{
    /// <summary>
    /// 
    /// Request for FuzzyAnalytics Project
    /// 
    /// @generated
    /// </summary>
    public class SessionStartRequest : FuzzNetRequest{
	    public string ClientVersion;
	    public string ClientPlatform;
	    public string UserId;
        public long StartTime;

        public SessionStartRequest()
            : base(){
    
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Analytics.Events.SessionStartRequest";
            json["ClientVersion"] = ClientVersion;
            json["ClientPlatform"] = ClientPlatform;
            json["UserId"] = UserId;
            json["StartTime"] = StartTime;
    	}

        public override void Deserialise(Dictionary<string,object> json){
            
            ClientVersion = SafeDeserialisation.GetValueOrDefault<string>(json, "ClientVersion");
            ClientPlatform = SafeDeserialisation.GetValueOrDefault<string>(json, "ClientPlatform");
            UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
            StartTime = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTime");

             base.Deserialise(json);
        }
        
    }
}
