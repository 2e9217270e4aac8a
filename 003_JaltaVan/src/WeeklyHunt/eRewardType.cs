/*
 * The rewards a weekly hunt week gives; the names are parsed from the server's hunt data.
 */
namespace WeeklyHunt
{
    public enum eRewardType
    {
        Coins,
        Gems,
        StartBoost,
        ScoreBoost,
        MysteryBox,
    }
}
