/*
 * Request that sends a user id and access token, written to and read from JSON under matching
 * keys.
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Facebook.SignIn
{
	public class ConnectFacebook : FuzzNetRequest
	{
		public string UserId;
		public string AccessToken;

		public ConnectFacebook(string userId, string accessToken) : base()
		{
			UserId = userId;
			AccessToken = accessToken;
		}

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Written after the base members, so this type name replaces any "$classname" the base
			// class set.
			json["$classname"] = "EvneDor.Facebook.SignIn.ConnectFacebook";
			json["UserId"] = UserId;
			json["AccessToken"] = AccessToken;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
			// Reads this type's fields before the base fields, the reverse of the order used when
			// writing.
			AccessToken = SafeDeserialisation.GetValueOrDefault<string>(json, "AccessToken");
			base.Deserialise(json);
		}
	}
}
