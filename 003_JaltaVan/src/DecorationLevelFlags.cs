/*
 * The decoration levels a track object is active at, one bit per DecorationLevel
 * (1 << (int)level). None means no level.
 */
[System.Flags]
public enum DecorationLevelFlags
{
    None = 0,
}
