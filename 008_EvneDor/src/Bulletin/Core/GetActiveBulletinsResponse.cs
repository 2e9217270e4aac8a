/*
 * Reply to the active-bulletin request, holding the bulletins as an array built from the JSON list
 * under "Bulletins".
 */
using System;
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class GetActiveBulletinsResponse : SelnoRelResponse
	{
		public Bulletin[] Bulletins;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Bulletin.Core.GetActiveBulletinsResponse";
			json["Bulletins"] = Bulletins;
		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			// The list is read, copied to an object array and passed to EvneDorTools.ConvertArray
			// to build the Bulletin array; a missing key starts from null.
			Bulletins = EvneDorTools.ConvertArray<Bulletin>(SafeDeserialisation.SafelyToArray<System.Object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json,"Bulletins",null))); ;
			
			
			
			
			
			
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
