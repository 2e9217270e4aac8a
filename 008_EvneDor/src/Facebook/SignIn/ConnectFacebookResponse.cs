/*
 * Response that holds a new access token, a display name and an existing identifier, each mapped
 * to a JSON key of the same name.
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Facebook.SignIn
{
	public class ConnectFacebookResponse : SelnoRelResponse
	{
		public string NewAccessToken;
		public string DisplayName;
		public string ExistingIdentifier;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			// Set after base.SerialiseMembers, so this class name overrides any value the base
			// class wrote under "$classname".
			json["$classname"] = "EvneDor.Facebook.SignIn.ConnectFacebookResponse";
			json["NewAccessToken"] = NewAccessToken;
			json["DisplayName"] = DisplayName;
			json["ExistingIdentifier"] = ExistingIdentifier;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// Each field is read with GetValueOrDefault, so a missing key falls back to that
			// call's default rather than reading the raw dictionary entry directly.
			NewAccessToken = SafeDeserialisation.GetValueOrDefault<string>(json, "NewAccessToken");
			DisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "DisplayName");
			ExistingIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "ExistingIdentifier");
			base.Deserialise(json);
		}
	}
}
