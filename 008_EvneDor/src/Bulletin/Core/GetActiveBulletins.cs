/*
 * Request sent through Send to ask for active bulletins. It carries two time offsets that
 * serialise as longs and default to 0 when absent on deserialisation.
 */
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class GetActiveBulletins : FuzzNetRequest
	{
		public long DebugTimeOffset;
		public long LocalTimeOffset;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Written after base.SerialiseMembers, so this class name is the one the receiver
			// sees.
			json["$classname"] = "EvneDor.Bulletin.Core.GetActiveBulletins";
			json["DebugTimeOffset"] = DebugTimeOffset;
			json["LocalTimeOffset"] = LocalTimeOffset;

		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			
			
			
			
			DebugTimeOffset = SafeDeserialisation.GetValueOrDefault<long>(json,"DebugTimeOffset",0L); ;
			LocalTimeOffset = SafeDeserialisation.GetValueOrDefault<long>(json,"LocalTimeOffset",0L); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
