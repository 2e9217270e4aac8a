/*
 * Popup form of the Facebook upsell, supplying only its screen name and inheriting all behaviour
 * from FacebookUpsellBase.
 */
#pragma warning disable 108,114

using UnityEngine;
using System;


public class FacebookUpsellPopup : FacebookUpsellBase<FacebookUpsellPopup>
{
	// Properties
	protected override String m_ScreenName
    {
		get
        {
			return "FacebookUpsellPopup";
		}
	}

	// Methods
	public FacebookUpsellPopup()
    {
		return;
	}

}
#pragma warning restore 108,114
