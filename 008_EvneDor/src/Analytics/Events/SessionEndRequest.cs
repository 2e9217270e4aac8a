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
	public class SessionEndRequest : FuzzNetRequest{
		public string SessionId;
		public long Timestamp;

		public SessionEndRequest()
			: base(){

		}

		protected override void SerialiseMembers(Dictionary<string, object> json) {
			base.SerialiseMembers(json);
			json["$classname"] = @"EvneDor.Analytics.Events.SessionEndRequest";
			json["SessionId"] = SessionId;
			json["Timestamp"] = Timestamp;
		}

		public override void Deserialise(Dictionary<string,object> json){
			SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
			Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
			base.Deserialise(json);
		}

	}
}
