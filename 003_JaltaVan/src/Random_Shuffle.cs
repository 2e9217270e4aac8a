/*
 * Shuffles a list or array in place (Fisher-Yates), with the engine's random numbers or with a
 * given seeded generator.
 */
using System.Collections.Generic;

public static class Random_Shuffle
{
    public static void Shuffle<T>(this IList<T> lList)
    {
        for (int i = lList.Count - 1; i > 0; i--)
        {
            Swap(lList, i, UnityEngine.Random.Range(0, i + 1));
        }
    }

    public static void Shuffle<T>(System.Random lRandom, IList<T> lList)
    {
        for (int i = lList.Count - 1; i > 0; i--)
        {
            Swap(lList, i, lRandom.Next(0, i + 1));
        }
    }

    private static void Swap<T>(IList<T> lList, int lA, int lB)
    {
        T lTemp = lList[lA];
        lList[lA] = lList[lB];
        lList[lB] = lTemp;
    }
}
