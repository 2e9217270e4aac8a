// Stand-in for the engine's AnimationCurve: keys joined by cubic Hermite segments, saved as
// {"m_Keys": [{"m_Time", "m_Value", "m_InTangent", "m_OutTangent"}...]}.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's AnimationCurve also has RemoveKey, MoveKey, SmoothTangents and the static Linear,
    /// Constant and EaseInOut builders, none of which this stub provides.
    /// </summary>
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_Keys;

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; }

        public WrapMode postWrapMode { get; set; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set { m_Keys = value == null ? new Keyframe[0] : value.OrderBy(k => k.time).ToArray(); }
        }

        public int length
        {
            get { return m_Keys.Length; }
        }

        public Keyframe this[int index]
        {
            get { return m_Keys[index]; }
        }

        // Inserts the key in time order; returns its index, or -1 if a key already has that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Length && m_Keys[index].time < key.time)
            {
                index++;
            }
            if (index < m_Keys.Length && m_Keys[index].time == key.time)
            {
                return -1;
            }
            Keyframe[] grown = new Keyframe[m_Keys.Length + 1];
            System.Array.Copy(m_Keys, 0, grown, 0, index);
            grown[index] = key;
            System.Array.Copy(m_Keys, index, grown, index + 1, m_Keys.Length - index);
            m_Keys = grown;
            return index;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1)
            {
                return m_Keys[0].value;
            }
            float start = m_Keys[0].time;
            float end = m_Keys[n - 1].time;
            if (time < start)
            {
                time = Wrap(preWrapMode, time, start, end);
            }
            else if (time > end)
            {
                time = Wrap(postWrapMode, time, start, end);
            }
            if (time <= start)
            {
                return m_Keys[0].value;
            }
            if (time >= end)
            {
                return m_Keys[n - 1].value;
            }
            int i = 0;
            while (m_Keys[i + 1].time < time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            float m0 = k0.outTangent;
            float m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                // Stepped key: hold the left value.
                return k0.value;
            }
            // Tangents are always applied unweighted here, whereas Unity also evaluates weighted
            // tangents when a key's weightedMode turns them on.
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        private static float Wrap(WrapMode mode, float time, float start, float end)
        {
            if (mode == WrapMode.Loop)
            {
                return start + Mathf.Repeat(time - start, end - start);
            }
            if (mode == WrapMode.PingPong)
            {
                return start + Mathf.PingPong(time - start, end - start);
            }
            return Mathf.Clamp(time, start, end);
        }
    }
}
