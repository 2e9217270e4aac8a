/*
 * Base bulletin record that round-trips its identifiers and priority through the JSON dictionaries
 * used for server messages, writing its fields after the base class and reading them before
 * calling it.
 */
using System;
using System.Collections.Generic;

namespace EvneDor.Bulletin.Core
{
	public class Bulletin : SelnoRelObject
	{
		[Obsolete("Use Identifier instead.")]
		public long UniqueIdentifier;
		public string Identifier;
		public int Priority;
        
        protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Bulletin.Core.Bulletin";
			json["UniqueIdentifier"] = UniqueIdentifier;
			json["Identifier"] = Identifier;
			json["Priority"] = Priority;

		}
		
		public override void Deserialise(Dictionary<string, object> json)
		{
			
			
			
			
			
			UniqueIdentifier = SafeDeserialisation.GetValueOrDefault<long>(json,"UniqueIdentifier",0L); ;
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json,"Identifier",null); ;
			// JSON integers arrive as long, so Priority is read as a long and cast to int; a
			// missing key gives 0.
			Priority = (int) SafeDeserialisation.GetValueOrDefault<long>(json,"Priority",0L); ;
			
			
			
			
			
			
			base.Deserialise(json);
		} 
	}
}
