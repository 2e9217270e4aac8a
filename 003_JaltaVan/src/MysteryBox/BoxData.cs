/*
 * Defines mystery box prize tables and draws from them. Each prize has a relative weight and a
 * quantity range; a box totals its prizes' weights, can rescale them to sum to 1, and picks a
 * prize by walking the cumulative weights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MysteryBox
{
    [System.Serializable]
    public class PrizeData
    {
        [UILocalisation("MysteryBox_")]
        public string localisedName;
        public float probabilityWeight;
        public int quantityMin;
        public int quantityMax;

        public int RandomQuantity()
        {
            // Unity's integer Range excludes its max, so the +1 makes quantityMax reachable: min 1
            // and max 3 give 1, 2 or 3.
            return UnityEngine.Random.Range(quantityMin,quantityMax + 1);
        }
    }

    [System.Serializable]
    public class BoxData
    {
        public EMysteryBoxType type;
        public List<PrizeData> prizes;

        public float GetTotalWeighting()
        {
            float weightTotal = 0;
            for (int i = 0; i < prizes.Count; i++)
            {
                weightTotal += prizes[i].probabilityWeight;
            }

            return weightTotal;
        }

        public void NormaliseProbabilityWeightings()
        {
            float totalWeight = GetTotalWeighting();
            // A zero or negative total cannot be divided by meaningfully, and a total of exactly 1
            // is already normalised.
            if (totalWeight <= 0 || totalWeight == 1)
            {
                return;
            }

            for (int i = 0; i < prizes.Count; i++)
            {
                prizes[i].probabilityWeight = prizes[i].probabilityWeight / totalWeight;
            }
        }

        public PrizeData RandomPrize()
        {
            float totalWeight = GetTotalWeighting();
            float weightRand = UnityEngine.Random.Range(0f, totalWeight);
            float worstWeight = 0;
            PrizeData lastPrize = null;

            for (int i = 0; i < prizes.Count; i++)
            {
                // With weights 2, 0 and 3 and a roll of 2.5, the first prize covers [0,2) and is
                // skipped, the zero-weight one covers nothing, and the third covers [2,5) and is
                // returned.
                if (worstWeight + prizes[i].probabilityWeight > weightRand)
                {
                    return prizes[i];
                }

                // Float Range can return the total itself, so the last positive-weight prize (or
                // the first prize if none has weight) serves as fallback; an empty list yields
                // null.
                if (prizes[i].probabilityWeight > 0 || lastPrize == null)
                {
                    lastPrize = prizes[i];
                }

                worstWeight += prizes[i].probabilityWeight;
            }

            return lastPrize;
        }
    }
}
