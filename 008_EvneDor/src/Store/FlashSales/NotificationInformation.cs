/*
 * Carries a flash-sale notification's title, message and media URL, writing them into a JSON
 * dictionary under a class-name tag and reading them back. Any missing key leaves its field at its
 * default value.
 */
using System.Collections.Generic;
using UnityEngine;


namespace EvneDor.Store.FlashSales
{
	public class NotificationInformation : SelnoRelObject
	{

		public string Title;
		public string Message;
		public string MediaURL;

		public NotificationInformation()
		{

		}

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers (json);

			json[ "$classname" ] = "EvneDor.Store.FlashSales.NotificationInformation";
			json[ "Title" ] = Title;
			json[ "Message" ] = Message;
			json[ "MediaURL" ] = MediaURL;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			Title = json.GetValueOrDefault<string>("Title");
			Message = json.GetValueOrDefault<string>("Message");
			MediaURL = json.GetValueOrDefault<string>("MediaURL");
			

			// The fields are read before the base class reads its own.
			base.Deserialise (json);
		}

	}
}
