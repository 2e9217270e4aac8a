/*
 * The pickups a track object's behaviours can react to; TrackObjectData maps each one to its
 * ePickups value (Rocket is the Trollcopter).
 */
public enum eTrackObjectPickup
{
    Rocket,
    Magnet,
    ScoreMultiplier,
    CoinMultiplier,
    CoinJump,
    DoubleJump,
    BoostStart,
}
