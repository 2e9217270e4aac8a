/*
 * How a distance along the endless track is measured: in raw track units, or scaled by each
 * theme's difficulty distance scale.
 */
public enum eDistanceType
{
    RawDistance,
    DifficultyDistance,
}
