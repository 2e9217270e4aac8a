/*
 * How much decoration the track is built with, chosen from the device's performance. Each value
 * is also the bit index of its DecorationLevelFlags flag.
 */
public enum DecorationLevel
{
    Low,
    Medium,
    High,
}
