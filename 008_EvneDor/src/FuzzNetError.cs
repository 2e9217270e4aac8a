/*
 * Server error object holding a message string, serialised under the classname
 * EvneDor.SelnoRelError.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor 
{
	public class FuzzNetError : SelnoRelResponse
	{
		public string message;
		
		public FuzzNetError() : base()
		{
		}
		
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// SelnoRelObjectCreator maps this name back to FuzzNetError.
			json ["$classname"] = "EvneDor.SelnoRelError";
			json ["message"] = message;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
			
			base.Deserialise(json);
		}

	}
}
