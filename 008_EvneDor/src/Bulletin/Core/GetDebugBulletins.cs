/*
 * Request carrying one document name, written under "DebugDocumentName" and read back as null when
 * that key is missing.
 */
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class GetDebugBulletins : FuzzNetRequest
	{
		public string DebugDocumentName;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Overwrites any class name set by the base call, so the receiver creates this type.
			json["$classname"] = "EvneDor.Bulletin.Core.GetDebugBulletins";
			json["DebugDocumentName"] = DebugDocumentName;

		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			
			
			
			
			DebugDocumentName = SafeDeserialisation.GetValueOrDefault<string>(json,"DebugDocumentName",null); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
