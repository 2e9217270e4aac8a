// Stand-in for NGUI's UITweener: the base of the tweens. While enabled it advances a 0..1 factor
// each frame over 'duration' seconds after 'delay' (real time unless ignoreTimeScale is off),
// once, looping or ping-ponging, hands the eased factor to OnUpdate, and when a one-way run ends
// it disables itself and executes onFinished with 'current' set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        BounceIn,
        BounceOut,
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    /// <summary>The tween whose onFinished is running.</summary>
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public bool ignoreTimeScale = true;
    public float delay = 0f;
    public float duration = 1f;
    public bool steeperCurves = false;
    public int tweenGroup = 0;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted = false;
    float mStartTime = 0f;
    float mDuration = 0f;
    float mAmountPerDelta = 1000f;
    float mFactor = 0f;

    /// <summary>How far the factor moves per second; its sign is the direction.</summary>
    float amountPerDelta
    {
        get
        {
            if (mDuration != duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
            }
            return mAmountPerDelta;
        }
    }

    protected virtual void Start()
    {
        Update();
    }

    void Update()
    {
        float lDelta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        float lTime = ignoreTimeScale ? RealTime.time : Time.time;
        if (!mStarted)
        {
            lDelta = 0f;
            mStarted = true;
            mStartTime = lTime + delay;
        }
        if (lTime < mStartTime)
        {
            return;
        }
        mFactor += (duration == 0f) ? 1f : amountPerDelta * lDelta;
        if (style == Style.Loop)
        {
            if (mFactor > 1f)
            {
                mFactor -= Mathf.Floor(mFactor);
            }
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mAmountPerDelta = -mAmountPerDelta;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mAmountPerDelta = -mAmountPerDelta;
            }
        }
        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current != this)
            {
                UITweener lBefore = current;
                current = this;
                if (onFinished != null)
                {
                    // Runs a copy, so callbacks may replace the list; one-shot entries are dropped.
                    List<EventDelegate> lFinished = onFinished;
                    onFinished = new List<EventDelegate>();
                    EventDelegate.Execute(lFinished);
                    for (int i = 0; i < lFinished.Count; i++)
                    {
                        EventDelegate lDelegate = lFinished[i];
                        if (lDelegate != null && !lDelegate.oneShot)
                        {
                            EventDelegate.Add(onFinished, lDelegate, lDelegate.oneShot);
                        }
                    }
                }
                current = lBefore;
            }
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    void OnDisable()
    {
        mStarted = false;
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    /// <summary>Applies the tween at the given point (0 start, 1 end) through its easing.</summary>
    public void Sample(float factor, bool isFinished)
    {
        float lValue = Mathf.Clamp01(factor);
        if (method == Method.EaseIn)
        {
            lValue = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - lValue));
            if (steeperCurves)
            {
                lValue *= lValue;
            }
        }
        else if (method == Method.EaseOut)
        {
            lValue = Mathf.Sin(0.5f * Mathf.PI * lValue);
            if (steeperCurves)
            {
                lValue = 1f - lValue;
                lValue = 1f - lValue * lValue;
            }
        }
        else if (method == Method.EaseInOut)
        {
            const float kTwoPi = Mathf.PI * 2f;
            lValue = lValue - Mathf.Sin(lValue * kTwoPi) / kTwoPi;
            if (steeperCurves)
            {
                lValue = lValue * 2f - 1f;
                float lSign = Mathf.Sign(lValue);
                lValue = 1f - Mathf.Abs(lValue);
                lValue = 1f - lValue * lValue;
                lValue = lSign * lValue * 0.5f + 0.5f;
            }
        }
        else if (method == Method.BounceIn)
        {
            lValue = BounceLogic(lValue);
        }
        else if (method == Method.BounceOut)
        {
            lValue = 1f - BounceLogic(1f - lValue);
        }
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(lValue) : lValue, isFinished);
    }

    static float BounceLogic(float val)
    {
        if (val < 0.363636f)
        {
            val = 7.5685f * val * val;
        }
        else if (val < 0.727272f)
        {
            val = 7.5625f * (val -= 0.545454f) * val + 0.75f;
        }
        else if (val < 0.909090f)
        {
            val = 7.5625f * (val -= 0.818181f) * val + 0.9375f;
        }
        else
        {
            val = 7.5625f * (val -= 0.9545454f) * val + 0.984375f;
        }
        return val;
    }

    public void Play()
    {
        Play(true);
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Runs the tween towards its end (forward) or its start, from where it is now.</summary>
    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward)
        {
            mAmountPerDelta = -mAmountPerDelta;
        }
        enabled = true;
        Update();
    }

    /// <summary>Puts the tween back at its start for the direction it plays in, and applies that value.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = (amountPerDelta < 0f) ? 1f : 0f;
        Sample(mFactor, false);
    }

    /// <summary>Applies the tween's value for the given eased factor.</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);

    public virtual void SetStartToCurrentValue()
    {
    }
}
