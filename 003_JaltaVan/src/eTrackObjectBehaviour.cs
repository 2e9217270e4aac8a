/*
 * Whether a track object is shown or hidden while a pickup is active.
 */
public enum eTrackObjectBehaviour
{
    Show,
    Hide,
}
