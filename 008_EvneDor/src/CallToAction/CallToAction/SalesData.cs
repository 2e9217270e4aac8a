/*
 * Sale record with an item identifier, start and end dates kept as strings, a weekly-repeat flag
 * and free-form extra data. It is round-tripped through the same JSON dictionary pattern as the
 * other records.
 */
using System.Collections.Generic;

namespace EvneDor.CallToAction.CallToAction
{
	public class SalesData : SelnoRelObject
	{
		public string itemID;
		public string startDate;
		public string endDate;
		public bool repeatWeekly;
		/// <summary>
		/// New instances start with an empty string, but Deserialise sets null when the key is
		/// missing.
		/// </summary>
		public string additionalData = "";
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.CallToAction.CallToAction.SalesData";
			json["itemID"] = itemID;
			json["startDate"] = startDate;
			json["endDate"] = endDate;
			json["repeatWeekly"] = repeatWeekly;
			json["additionalData"] = additionalData;

		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			
			
			
			
			itemID = SafeDeserialisation.GetValueOrDefault<string>(json,"itemID",null); ;
			startDate = SafeDeserialisation.GetValueOrDefault<string>(json,"startDate",null); ;
			endDate = SafeDeserialisation.GetValueOrDefault<string>(json,"endDate",null); ;
			// A record without this key reads as false.
			repeatWeekly = SafeDeserialisation.GetValueOrDefault<bool>(json,"repeatWeekly",false); ;
			additionalData = SafeDeserialisation.GetValueOrDefault<string>(json,"additionalData",null); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
