/*
 * Attribute that attaches a display name string to the code element it marks, readable through
 * FriendlyName.
 */
using System;

namespace JaltaVan
{
	public class USequencerFriendlyNameAttribute : System.Attribute
	{
		private string friendlyName;
		
		public USequencerFriendlyNameAttribute( string myFriendlyName )
		{
			this.friendlyName = myFriendlyName;
		}

		public string FriendlyName
		{
			get { return this.friendlyName; }
		}
	}
}
