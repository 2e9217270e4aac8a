/*
 * Response that carries a list of social user records for friends and maps it to and from the JSON
 * dictionary used by SelnoRelResponse.
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Facebook.Friends
{
	public class GetFacebookFriendsResponse : SelnoRelResponse
	{
		public EvneDor.UserAccount.Common.BasicSocialUserInformation[] Friends;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Facebook.Friends.GetFacebookFriendsResponse";
			json["Friends"] = Friends;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// Reads "Friends" as a list of objects and converts it to BasicSocialUserInformation
			// entries, then lets the base class read its own fields.
			Friends = EvneDorTools.ConvertArray<EvneDor.UserAccount.Common.BasicSocialUserInformation>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Friends")));
			base.Deserialise(json);
		}
	}
}
