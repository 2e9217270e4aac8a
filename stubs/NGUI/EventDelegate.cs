// Stand-in for NGUI's EventDelegate: a callback kept as a target and method name (found by
// reflection, private methods included) with arguments, or as a plain delegate; lists of them are
// executed in order, one-shot entries removed once run.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>One argument of the bound method.</summary>
    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Holds only a value set in code, which Unity does not serialize; NGUI's Parameter can
        /// also take its value from a serialized object and field name, which this stub does not.
        /// </summary>
        [NonSerialized] object mValue;

        public Parameter()
        {
        }

        public Parameter(object val)
        {
            mValue = val;
        }

        public object value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;

    /// <summary>Removed from its list after it has run once.</summary>
    public bool oneShot = false;

    [NonSerialized] Callback mCachedCallback;
    [NonSerialized] bool mRawDelegate = false;
    [NonSerialized] bool mCached = false;
    [NonSerialized] MethodInfo mMethod;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        Set(call);
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        Set(target, methodName);
    }

    public MonoBehaviour target
    {
        get { return mTarget; }
        set
        {
            mTarget = value;
            mCachedCallback = null;
            mRawDelegate = false;
            mCached = false;
            mMethod = null;
            mParameters = null;
        }
    }

    public string methodName
    {
        get { return mMethodName; }
        set
        {
            mMethodName = value;
            mCachedCallback = null;
            mRawDelegate = false;
            mCached = false;
            mMethod = null;
            mParameters = null;
        }
    }

    /// <summary>One entry per argument of the bound method; null when it takes none or none is bound.</summary>
    public Parameter[] parameters
    {
        get
        {
            if (!mCached)
            {
                Cache();
            }
            return mParameters;
        }
    }

    public bool isValid
    {
        get
        {
            if (!mCached)
            {
                Cache();
            }
            return (mRawDelegate && mCachedCallback != null) || (mTarget != null && !string.IsNullOrEmpty(mMethodName));
        }
    }

    static string GetMethodName(Callback callback)
    {
        return callback.Method.Name;
    }

    static bool IsValid(Callback callback)
    {
        return callback != null && callback.Method != null;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return !isValid;
        }
        if (obj is Callback)
        {
            Callback lCallback = (Callback)obj;
            if (lCallback.Equals(mCachedCallback))
            {
                return true;
            }
            MonoBehaviour lTarget = lCallback.Target as MonoBehaviour;
            return !mRawDelegate && lTarget != null && mTarget == lTarget && string.Equals(mMethodName, GetMethodName(lCallback));
        }
        if (obj is EventDelegate)
        {
            EventDelegate lOther = (EventDelegate)obj;
            if (mRawDelegate || lOther.mRawDelegate)
            {
                return mRawDelegate && lOther.mRawDelegate && Equals(mCachedCallback, lOther.mCachedCallback);
            }
            return mTarget == lOther.mTarget && string.Equals(mMethodName, lOther.mMethodName);
        }
        return false;
    }

    public override int GetHashCode()
    {
        return mMethodName == null ? 0 : mMethodName.GetHashCode();
    }

    /// <summary>A method of a script is kept by target and name (so it survives cloning); any other delegate is kept as it is.</summary>
    void Set(Callback call)
    {
        Clear();
        if (IsValid(call))
        {
            mTarget = call.Target as MonoBehaviour;
            if (mTarget == null)
            {
                mRawDelegate = true;
                mCachedCallback = call;
                mMethodName = null;
            }
            else
            {
                mMethodName = GetMethodName(call);
                mCachedCallback = call;
                mRawDelegate = false;
            }
        }
    }

    void Set(MonoBehaviour target, string methodName)
    {
        Clear();
        mTarget = target;
        mMethodName = methodName;
    }

    void Clear()
    {
        mTarget = null;
        mMethodName = null;
        mRawDelegate = false;
        mCachedCallback = null;
        mParameters = null;
        mCached = false;
        mMethod = null;
    }

    /// <summary>Finds the named method on the target (its own class first, then its bases) and sizes the parameters to it.</summary>
    void Cache()
    {
        mCached = true;
        if (mRawDelegate)
        {
            return;
        }
        if (mCachedCallback != null && mCachedCallback.Target == (object)mTarget && GetMethodName(mCachedCallback) == mMethodName)
        {
            return;
        }
        mCachedCallback = null;
        mMethod = null;
        if (mTarget == null || string.IsNullOrEmpty(mMethodName))
        {
            return;
        }
        for (Type lType = mTarget.GetType(); lType != null && mMethod == null; lType = lType.BaseType)
        {
            foreach (MethodInfo lMethod in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (lMethod.Name == mMethodName && !lMethod.ContainsGenericParameters)
                {
                    mMethod = lMethod;
                    break;
                }
            }
        }
        if (mMethod == null)
        {
            Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType(), mTarget);
            return;
        }
        if (mMethod.ReturnType != typeof(void))
        {
            Debug.LogError(mTarget.GetType() + "." + mMethodName + " must have a 'void' return type.", mTarget);
            mMethod = null;
            return;
        }
        ParameterInfo[] lInfos = mMethod.GetParameters();
        if (lInfos.Length == 0)
        {
            mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mMethod);
            mParameters = null;
            return;
        }
        if (mParameters == null || mParameters.Length != lInfos.Length)
        {
            mParameters = new Parameter[lInfos.Length];
            for (int i = 0; i < mParameters.Length; i++)
            {
                mParameters[i] = new Parameter();
            }
        }
    }

    /// <summary>Calls the delegate; false if nothing is bound. Exceptions thrown by the call reach the caller.</summary>
    public bool Execute()
    {
        if (!mCached)
        {
            Cache();
        }
        if (mCachedCallback != null)
        {
            mCachedCallback();
            return true;
        }
        if (mMethod != null && mTarget != null)
        {
            object[] lArgs = null;
            if (mParameters != null && mParameters.Length > 0)
            {
                lArgs = new object[mParameters.Length];
                for (int i = 0; i < lArgs.Length; i++)
                {
                    lArgs[i] = mParameters[i] != null ? mParameters[i].value : null;
                }
            }
            try
            {
                mMethod.Invoke(mTarget, lArgs);
            }
            catch (TargetInvocationException lException)
            {
                // The called method's own exception is rethrown unwrapped, with its stack trace
                // kept; NGUI's EventDelegate catches only ArgumentException here, so there the
                // same exception reaches the caller wrapped in a TargetInvocationException.
                ExceptionDispatchInfo.Capture(lException.InnerException).Throw();
            }
            catch (ArgumentException lException)
            {
                Debug.LogError("Failed to call " + mTarget.GetType() + "." + mMethodName + ": " + lException.Message, mTarget);
            }
            return true;
        }
        return false;
    }

    /// <summary>Runs each entry in order, logging what one throws; an entry may clear or change the list while it runs.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count; )
        {
            EventDelegate lDelegate = list[i];
            if (lDelegate != null)
            {
                try
                {
                    lDelegate.Execute();
                }
                catch (Exception lException)
                {
                    Debug.LogException(lException);
                }
                if (i >= list.Count)
                {
                    break;
                }
                if (list[i] != lDelegate)
                {
                    continue;
                }
                if (lDelegate.oneShot)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            ++i;
        }
    }

    /// <summary>Makes the callback the list's only entry.</summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list != null)
        {
            EventDelegate lDelegate = new EventDelegate(callback);
            list.Clear();
            list.Add(lDelegate);
            return lDelegate;
        }
        return null;
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        if (list != null)
        {
            list.Clear();
            list.Add(del);
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    /// <summary>Adds the callback unless the list already holds it; returns the entry.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null)
        {
            Debug.LogWarning("Attempting to add a callback to a list that's null");
            return null;
        }
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate lExisting = list[i];
            if (lExisting != null && lExisting.Equals(callback))
            {
                return lExisting;
            }
        }
        EventDelegate lDelegate = new EventDelegate(callback);
        lDelegate.oneShot = oneShot;
        list.Add(lDelegate);
        return lDelegate;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        Add(list, ev, ev.oneShot);
    }

    /// <summary>Adds a copy of the entry unless the list already holds an equal one.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (ev.mRawDelegate || ev.target == null || string.IsNullOrEmpty(ev.methodName))
        {
            Add(list, ev.mCachedCallback, oneShot);
            return;
        }
        if (list == null)
        {
            Debug.LogWarning("Attempting to add a callback to a list that's null");
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate lExisting = list[i];
            if (lExisting != null && lExisting.Equals(ev))
            {
                return;
            }
        }
        EventDelegate lCopy = new EventDelegate(ev.target, ev.methodName);
        lCopy.oneShot = oneShot;
        if (ev.mParameters != null && ev.mParameters.Length > 0)
        {
            lCopy.mParameters = new Parameter[ev.mParameters.Length];
            for (int i = 0; i < ev.mParameters.Length; i++)
            {
                lCopy.mParameters[i] = ev.mParameters[i];
            }
        }
        list.Add(lCopy);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                EventDelegate lDelegate = list[i];
                if (lDelegate != null && lDelegate.Equals(callback))
                {
                    list.RemoveAt(i);
                    return true;
                }
            }
        }
        return false;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                EventDelegate lDelegate = list[i];
                if (lDelegate != null && lDelegate.Equals(ev))
                {
                    list.RemoveAt(i);
                    return true;
                }
            }
        }
        return false;
    }
}
