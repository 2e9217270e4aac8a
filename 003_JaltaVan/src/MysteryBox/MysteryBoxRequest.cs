/*
 * Stores a mystery box type and style and draws a random prize for them from MysteryBoxManager.
 */
using System;

namespace MysteryBox
{
    [Serializable]
    public class MysteryBoxRequest
    {
        public EMysteryBoxType m_Type;
        public EMysteryBoxStyle m_Style;

        public PrizeInstance AddRandomPrize()
        {
            return MysteryBoxManager.Instance.RandomPrize(m_Type, m_Style);
        }
    }
}
