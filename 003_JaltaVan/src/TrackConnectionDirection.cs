/*
 * The two ends of a track connection: where a track is entered and where it is left.
 */
public enum TrackConnectionDirection
{
    Input,
    Output,
}
