/*
 * Bulletin addressed from one user identifier to another, with a receipt flag and a send
 * timestamp. Its own fields and the inherited ones are written after the base call and read before
 * base.Deserialise, giving null, false or 0 when a key is missing.
 */
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class UserBulletin : Bulletin
	{
		public string TargetUserIdentifier;
		public string SourceUserIdentifier;
		public bool RequestedReceipt;
		public long SentTimestamp;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Overwrites the class name Bulletin wrote; ReceiptBulletin's later write in turn
			// replaces this one.
			json["$classname"] = "EvneDor.Bulletin.Core.UserBulletin";
			json["TargetUserIdentifier"] = TargetUserIdentifier;
			json["SourceUserIdentifier"] = SourceUserIdentifier;
			json["RequestedReceipt"] = RequestedReceipt;
			json["SentTimestamp"] = SentTimestamp;
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;

		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			
			
			
			
			TargetUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json,"TargetUserIdentifier",null); ;
			SourceUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json,"SourceUserIdentifier",null); ;
			RequestedReceipt = SafeDeserialisation.GetValueOrDefault<bool>(json,"RequestedReceipt",false); ;
			SentTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json,"SentTimestamp",0L); ;
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json,"UniqueIdentifier",0L); ;
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json,"Identifier",null); ;
			// Read as a long and cast to int, as in Bulletin, because JSON integers arrive as
			// long.
			Priority = (int) SafeDeserialisation.GetValueOrDefault<long>(json,"Priority",0L); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
