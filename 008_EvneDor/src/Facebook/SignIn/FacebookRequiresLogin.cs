/*
 * A FuzzNetError that writes its own classname into its JSON, so SelnoRelObjectCreator rebuilds it
 * as this type rather than as the base error.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.Facebook.SignIn
{
	public class FacebookRequiresLogin : FuzzNetError 
	{
		public FacebookRequiresLogin() : base() 
		{
		}
		
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Overwrites the SelnoRelError name the base call wrote just before.
			json["$classname"] = "EvneDor.Facebook.SignIn.FacebookRequiresLogin";
			json["message"] = message;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
			
			base.Deserialise(json);
		}
	}
}
