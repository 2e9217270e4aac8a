/*
 * Declares an empty gift-giving screen whose behaviour all comes from UISingletonScreen.
 */
using EvneDor.HugoTrollRace2.Gifting;

public class GiftBoxGive : UISingletonScreen<GiftBoxGive>
{
}
