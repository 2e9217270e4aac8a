/*
 * Reply holding the list of sales records. It is serialised with the array object itself and
 * rebuilt on read from the JSON list under "sales".
 */
using System;
using System.Collections.Generic;

namespace EvneDor.CallToAction.CallToAction
{
	public class SalesDataResponse : SelnoRelResponse
	{
		public SalesData[] sales;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.CallToAction.CallToAction.SalesDataResponse";
			json["sales"] = sales;
		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			// Reads the list, copies it to an object array and hands it to
			// EvneDorTools.ConvertArray to build the SalesData array.
			sales = EvneDorTools.ConvertArray<SalesData>(SafeDeserialisation.SafelyToArray<System.Object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json,"sales",null))); ;
			
			
			
			
			
			
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
