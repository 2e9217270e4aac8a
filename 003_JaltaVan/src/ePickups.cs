/*
 * The pickups a run can hand out. The names are localisation, store and setting keys
 * ("Upgrade_<name>"), and the numbers are stored in mission data. The shop offers an upgrade for
 * every value from Hugo up to Count; the pickups after Count have no upgrades.
 */
public enum ePickups
{
    Hugo,
    Invincibility,
    CoinJump,
    Trollcopter,
    DoubleJump,
    ScoreMultiplier,
    CoinMultiplier,
    Magnet,
    BoostStart,
    Count,
    HuntToken,
    MysteryBox,
    GiftDice,
    LetterPickup,
}
