/*
 * Where a track object sits relative to the sky coins of a boost start: not affected at all (on
 * the floor, the plain track object's mode, is the same), as a sky pickup, or partly in the sky.
 */
public enum eTrackObjectSkyMode
{
    None,
    Floor = None,
    SkyPickup,
    SkyPartial,
}
