/*
 * Categories a track piece belongs to, combined as flags; track selection requires some and
 * excludes others. None is the empty set.
 */
[System.Flags]
public enum TrackCategory
{
    None = 0,
    Random = 1 << 0,
    ManuallyAdded = 1 << 1,
}
