/*
 * Request carrying only a user id, serialised under "UserId" with its type name under
 * "$classname".
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Facebook.SignIn
{
	public class DisconnectFacebook : FuzzNetRequest
	{
		public string UserId;

		/// <summary>
		/// Leaves UserId unset, so callers assign it before the request is serialised.
		/// </summary>
		public DisconnectFacebook() : base()
		{
		}

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Facebook.SignIn.DisconnectFacebook";
			json["UserId"] = UserId;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
			base.Deserialise(json);
		}
	}
}
