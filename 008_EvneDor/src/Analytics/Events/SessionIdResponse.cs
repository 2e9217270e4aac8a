using EvneDor.MiniJSON;
using System.Collections.Generic;
using FuzzyFullInspector;

namespace EvneDor.Analytics.Events{
    /// <summary>
    /// 
    /// Response for FuzzyAnalytics Project
    /// @generated
    /// </summary>
    public class SessionIdResponse : SelnoRelResponse{
	    public string SessionId;

        public SessionIdResponse()
            : base(){
    
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Analytics.Events.SessionIdResponse";
            json["SessionId"] = SessionId;
        }

        public override void Deserialise(Dictionary<string,object> json){
            
            SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");

             base.Deserialise(json);
        }
        
    }
}
