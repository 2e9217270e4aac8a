// Stand-in for the engine's Gradient: colour keys and alpha keys blended linearly.
using System.Linq;

namespace UnityEngine
{
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        public Gradient()
        {
            m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        /// <summary>
        /// colorKeys and alphaKeys can only be read here, whereas Unity's Gradient also lets both
        /// be set directly.
        /// </summary>
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
        }

        /// <summary>
        /// Key counts are not limited here, whereas Unity's Gradient holds at most eight colour
        /// keys and eight alpha keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            m_AlphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        /// <summary>
        /// This always blends linearly between keys, whereas Unity's Gradient also has a stepped
        /// mode.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_ColorKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    c = m_ColorKeys[0].color;
                }
                else if (i == n)
                {
                    c = m_ColorKeys[n - 1].color;
                }
                else
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    c = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
                }
            }
            float alpha = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_AlphaKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    alpha = m_AlphaKeys[0].alpha;
                }
                else if (i == n)
                {
                    alpha = m_AlphaKeys[n - 1].alpha;
                }
                else
                {
                    GradientAlphaKey k0 = m_AlphaKeys[i - 1];
                    GradientAlphaKey k1 = m_AlphaKeys[i];
                    alpha = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
