/*
 * The prizes a mystery box can hold.
 */
namespace MysteryBox
{
    public enum ePrizeType
    {
        Coin,
        Gem,
        StartBoost,
        ScoreBoost,
    }
}
