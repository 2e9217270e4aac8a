// Stand-in for the engine's legacy Animation component, its states and clips: no pose is
// sampled, but playback time runs on the player loop's clock (after Update), so IsPlaying,
// queued clips, cross-fades and wrap modes behave as the engine's do for the clips' lengths. The
// clips saved with the component (m_Animations) are its states, each under its clip's name.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    /// <summary>A clip: its length comes from its asset (an .anim file in Resources holds JSON
    /// such as {"m_Length": 1.5, "m_WrapMode": 2}).</summary>
    public sealed class AnimationClip : Object
    {
        [SerializeField]
        float m_Length;

        [SerializeField]
        WrapMode m_WrapMode;

        public float length
        {
            get { return m_Length; }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        /// <summary>
        /// Does nothing here, whereas the engine poses the object as the clip stands at that time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal readonly Animation m_Animation;
        internal readonly string m_Name;
        internal AnimationClip m_Clip;
        internal bool m_Enabled;
        internal float m_Time;
        internal float m_FadeOut = -1f;

        internal AnimationState(Animation animation, AnimationClip clip, string name)
        {
            m_Animation = animation;
            m_Clip = clip;
            m_Name = name;
        }

        internal override bool IsValid
        {
            get { return !Object.IsNull(m_Animation) && m_Animation.m_States.Exists(s => ReferenceEquals(s, this)); }
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                m_FadeOut = -1f;
            }
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? m_Time / length : 0f; }
            set { m_Time = value * length; }
        }

        public float speed { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return m_Clip != null ? m_Clip.length : 0f; }
        }

        internal void Stop()
        {
            m_Enabled = false;
            m_FadeOut = -1f;
            m_Time = 0f;
        }

        /// <summary>Moves time on; false once a clip that does not repeat has run out.</summary>
        internal bool Advance(float lDeltaTime)
        {
            m_Time += lDeltaTime * speed;
            if (m_FadeOut >= 0f)
            {
                m_FadeOut -= lDeltaTime;
                if (m_FadeOut <= 0f)
                {
                    return false;
                }
            }
            WrapMode lWrap = wrapMode != WrapMode.Default ? wrapMode : (m_Clip != null ? m_Clip.wrapMode : WrapMode.Default);
            if (lWrap == WrapMode.Loop || lWrap == WrapMode.PingPong || lWrap == WrapMode.ClampForever)
            {
                return true;
            }
            return speed >= 0f ? m_Time < length : m_Time > 0f;
        }
    }

    public sealed class Animation : Behaviour, ISerializationCallbackReceiver
    {
        [SerializeField]
        AnimationClip[] m_Animations = new AnimationClip[0];

        internal List<AnimationState> m_States = new List<AnimationState>();
        List<KeyValuePair<string, float>> m_Queue = new List<KeyValuePair<string, float>>();
        WrapMode m_WrapMode;

        public AnimationClip clip { get; set; }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set
            {
                m_WrapMode = value;
                foreach (AnimationState lState in m_States)
                {
                    lState.wrapMode = value;
                }
            }
        }

        public bool isPlaying
        {
            get { return m_States.Exists(s => s.m_Enabled); }
        }

        public AnimationState this[string name]
        {
            get { return m_States.Find(s => s.m_Name == name); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState lState = this[name];
            return lState != null && lState.m_Enabled;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                Debug.LogError("AddClip: clip is null");
                return;
            }
            AnimationState lState = this[newName];
            if (lState != null)
            {
                lState.m_Clip = clip;
                return;
            }
            lState = new AnimationState(this, clip, newName);
            lState.wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_WrapMode;
            m_States.Add(lState);
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState lState = this[name];
            return lState != null ? lState.m_Clip : null;
        }

        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            AnimationState lState = m_States.Find(s => s.m_Clip == clip);
            if (lState == null)
            {
                AddClip(clip, clip.name);
                lState = this[clip.name];
            }
            return Play(lState.m_Name);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>
        /// The mode is ignored: every other state stops, as StopAll does in the engine, where
        /// StopSameLayer stops only the states on the same layer.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState lState = this[animation];
            if (lState == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            m_Queue.Clear();
            foreach (AnimationState lOther in m_States)
            {
                if (!ReferenceEquals(lOther, lState))
                {
                    lOther.Stop();
                }
            }
            lState.enabled = true;
            return true;
        }

        public void CrossFade(string animation)
        {
            CrossFade(animation, 0.3f);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            AnimationState lState = this[animation];
            if (lState == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return;
            }
            m_Queue.Clear();
            foreach (AnimationState lOther in m_States)
            {
                if (!ReferenceEquals(lOther, lState) && lOther.m_Enabled)
                {
                    if (fadeLength > 0f)
                    {
                        // A fade here only counts down, and the state stops once the count runs
                        // out, with no weights blended as in the engine.
                        lOther.m_FadeOut = fadeLength;
                    }
                    else
                    {
                        lOther.Stop();
                    }
                }
            }
            lState.enabled = true;
        }

        /// <summary>
        /// Returns the named state itself, whereas the engine plays a queued copy of it and returns
        /// that copy.
        /// </summary>
        public AnimationState PlayQueued(string animation)
        {
            return Queue(animation, -1f);
        }

        public AnimationState CrossFadeQueued(string animation, float fadeLength)
        {
            return Queue(animation, fadeLength);
        }

        AnimationState Queue(string lName, float lFadeLength)
        {
            AnimationState lState = this[lName];
            if (lState == null)
            {
                Debug.LogWarning("The animation state " + lName + " could not be played because it couldn't be found!");
                return null;
            }
            m_Queue.Add(new KeyValuePair<string, float>(lName, lFadeLength));
            if (!isPlaying)
            {
                StartQueued();
            }
            return lState;
        }

        void StartQueued()
        {
            KeyValuePair<string, float> lNext = m_Queue[0];
            m_Queue.RemoveAt(0);
            List<KeyValuePair<string, float>> lRest = new List<KeyValuePair<string, float>>(m_Queue);
            if (lNext.Value >= 0f)
            {
                CrossFade(lNext.Key, lNext.Value);
            }
            else
            {
                Play(lNext.Key);
            }
            m_Queue = lRest;
        }

        public void Stop()
        {
            m_Queue.Clear();
            foreach (AnimationState lState in m_States)
            {
                lState.Stop();
            }
        }

        public void Stop(string name)
        {
            AnimationState lState = this[name];
            if (lState != null)
            {
                lState.Stop();
            }
        }

        public void Rewind()
        {
            foreach (AnimationState lState in m_States)
            {
                lState.m_Time = 0f;
            }
        }

        /// <summary>
        /// Does nothing here, whereas the engine applies the current state of every animation to
        /// the object at once.
        /// </summary>
        public void Sample()
        {
        }

        /// <summary>Runs playback on by a frame; the player loop calls it after Update.</summary>
        internal void Tick(float lDeltaTime)
        {
            foreach (AnimationState lState in m_States.ToArray())
            {
                if (lState.m_Enabled && !lState.Advance(lDeltaTime))
                {
                    lState.Stop();
                }
            }
            if (m_Queue.Count > 0 && !isPlaying)
            {
                StartQueued();
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            foreach (AnimationClip lClip in m_Animations)
            {
                AddClip(lClip, lClip.name);
            }
        }

        internal override void AfterClone()
        {
            List<AnimationState> lSource = m_States;
            m_States = new List<AnimationState>();
            m_Queue = new List<KeyValuePair<string, float>>();
            foreach (AnimationState lState in lSource)
            {
                AnimationState lCopy = new AnimationState(this, lState.m_Clip, lState.m_Name);
                lCopy.wrapMode = lState.wrapMode;
                lCopy.speed = lState.speed;
                m_States.Add(lCopy);
            }
        }
    }
}
