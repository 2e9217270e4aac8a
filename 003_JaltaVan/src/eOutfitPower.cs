/*
 * The bonus an outfit gives: a score multiplier or a longer timer for one pickup. The names are
 * localisation keys ("PowerDescription_<name>").
 */
public enum eOutfitPower
{
    None,
    ScoreMultiplier,
    MagnetTimer,
    DoubleJumpTimer,
    TrollcopterTimer,
    InvincibilityTimer,
}
