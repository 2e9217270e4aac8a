/*
 * Declares an empty gift-giving screen whose behaviour all comes from UISingletonScreen.
 */
using EvneDor.MiderelTrollRace2.Gifting;

public class GiftBoxGive : UISingletonScreen<GiftBoxGive>
{
}
