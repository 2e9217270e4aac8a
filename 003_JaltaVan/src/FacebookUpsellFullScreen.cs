/*
 * Full-screen form of the Facebook upsell, adding only its screen name to the shared behaviour of
 * FacebookUpsellBase.
 */
#pragma warning disable 108,114

using UnityEngine;
using System;


public class FacebookUpsellFullScreen : FacebookUpsellBase<FacebookUpsellFullScreen>
{
	// Properties
	protected override String m_ScreenName
    {
		get
        {
			return "FacebookUpsellFullScreen";
		}
	}

	// Methods
	public FacebookUpsellFullScreen()
    {
		return;
	}

}
#pragma warning restore 108,114
