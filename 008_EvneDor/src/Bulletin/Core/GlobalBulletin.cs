/*
 * Bulletin with start and end timestamps serialised as longs; it also writes and reads the
 * inherited identifier and priority fields itself.
 */
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class GlobalBulletin : Bulletin
	{
		public long StartTimestamp;
		public long EndTimestamp;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Replaces the class name Bulletin wrote just before. The three inherited fields are
			// then written again with the same values the base already stored.
			json["$classname"] = "EvneDor.Bulletin.Core.GlobalBulletin";
			json["StartTimestamp"] = StartTimestamp;
			json["EndTimestamp"] = EndTimestamp;
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;

		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			
			
			
			
			StartTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json,"StartTimestamp",0L); ;
			EndTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json,"EndTimestamp",0L); ;
			// The inherited fields are read here and then again by base.Deserialise, with the same
			// keys and defaults, so the outcome is the same.
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json,"UniqueIdentifier",0L); ;
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json,"Identifier",null); ;
			Priority = (int) SafeDeserialisation.GetValueOrDefault<long>(json,"Priority",0L); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
