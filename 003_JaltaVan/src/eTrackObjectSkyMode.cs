/*
 * Where a track object sits relative to the sky coins of a boost start: on the floor only, as a
 * sky pickup, partly in the sky, or not affected at all.
 */
public enum eTrackObjectSkyMode
{
    None,
    Floor,
    SkyPickup,
    SkyPartial,
}
