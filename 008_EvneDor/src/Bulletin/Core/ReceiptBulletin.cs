/*
 * User bulletin that records when it was received and carries the bulletin it answers, nested as
 * its own JSON object. Like its parents, it writes its fields after the base call, so its class
 * name is the one kept. It reads all fields, inherited ones included, before calling
 * base.Deserialise.
 */
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class ReceiptBulletin : UserBulletin
	{
		public long ReceivedTimestamp;
		public Bulletin OriginalBulletin;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Bulletin.Core.ReceiptBulletin";
			json["ReceivedTimestamp"] = ReceivedTimestamp;
			// The nested bulletin is placed in the dictionary as the object itself, not as a
			// dictionary.
			json["OriginalBulletin"] = OriginalBulletin;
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
			
			
			
			
			
			ReceivedTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json,"ReceivedTimestamp",0L); ;
			// The nested dictionary is turned into an object by EvneDorTools.ConvertObject and
			// then cast, so the result must be a Bulletin or one of its subtypes.
			OriginalBulletin = (Bulletin) EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json,"OriginalBulletin",null));
			TargetUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json,"TargetUserIdentifier",null); ;
			SourceUserIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json,"SourceUserIdentifier",null); ;
			RequestedReceipt = SafeDeserialisation.GetValueOrDefault<bool>(json,"RequestedReceipt",false); ;
			SentTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json,"SentTimestamp",0L); ;
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json,"UniqueIdentifier",0L); ;
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json,"Identifier",null); ;
			Priority = (int) SafeDeserialisation.GetValueOrDefault<long>(json,"Priority",0L); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
