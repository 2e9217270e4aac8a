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
    public class EventLog : FuzzNetRequest{
    	public string SessionId;
    	public string EventKey;
        public long Timestamp;
        public Dictionary<string, object> Parameters;	// Dynamic Data

        public EventLog()
            : base(){

        }
        public EventLog(string lSessionId, long lTimestamp, string lEventKey, Dictionary<string, object> lParameters = null)
            : base(){
            SessionId = lSessionId;
            Timestamp = lTimestamp;
            EventKey = lEventKey;
            Parameters = lParameters;
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Analytics.Events.EventLog";
            json["SessionId"] = SessionId;
            json["EventKey"] = EventKey;
            json["Timestamp"] = Timestamp;
            json["Parameters"] = Parameters;
        }

        public override void Deserialise(Dictionary<string,object> json){
            SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
            EventKey = SafeDeserialisation.GetValueOrDefault<string>(json, "EventKey");
            Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            Parameters = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "Parameters"));
            base.Deserialise(json);
        }
        
        
        public static EventLog FromJson(string lJson){
            EventLog lRet = new EventLog();
            lRet.Deserialise(Json.Deserialize(lJson) as Dictionary<string,object>);
            return lRet;
        }
    }
}
