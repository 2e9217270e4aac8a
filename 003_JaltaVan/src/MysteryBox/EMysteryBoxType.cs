/*
 * The mystery box tiers, in order; the names are the global config keys ("MysteryBox_<name>")
 * and are parsed from server data.
 */
namespace MysteryBox
{
    public enum EMysteryBoxType
    {
        Tier0,
        Tier1,
    }
}
