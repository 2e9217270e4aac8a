/*
 * Plain data holder grouping a box style, box and prize data, their UI data, and quantity.
 */
using UnityEngine;

namespace MysteryBox
{
    public class PrizeInstance
    {
        public EMysteryBoxStyle style;
        public BoxData boxData;
        public PrizeData prizeData;
        public PrizeUIData prizeUIData;
        public BoxUIData boxUIData;
        public int quantity;
    }
}
