/*
 * An integer from a seeded generator in the engine's Random.Range style: from min up to but not
 * including max.
 */
public static class SystemRandomExtensions
{
    public static int NextInt(this System.Random lRandom, int lMin, int lMax)
    {
        return lRandom.Next(lMin, lMax);
    }
}
