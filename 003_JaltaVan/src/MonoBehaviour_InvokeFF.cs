/*
 * Calls a script's method by name after a delay in seconds or in frames, with arguments, and
 * lets the script check for and cancel such pending calls by method name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Calls a script's method by name after a delay in seconds or frames, with arguments, and keeps
/// the pending calls per script so they can be checked or cancelled. Scheduling records the method
/// name in the script's list and starts a coroutine that waits, drops that record, and then looks
/// the method up by reflection. Cancelling removes the records with that name and stops their
/// coroutines.
/// </summary>
public static class MonoBehaviour_InvokeFF
{
    private class PendingCall
    {
        public string m_Method;
        public Coroutine m_Coroutine;
    }

    private static readonly Dictionary<MonoBehaviour, List<PendingCall>> s_Pending = new Dictionary<MonoBehaviour, List<PendingCall>>();

    public static void InvokeFF(this MonoBehaviour lBehaviour, string lMethod, float lDelay, params object[] lArgs)
    {
        // One WaitForSeconds, yielded once.
        Schedule(lBehaviour, lMethod, new WaitForSeconds(lDelay), 1, lArgs);
    }

    public static void InvokeFrameFF(this MonoBehaviour lBehaviour, string lMethod, int lFrames, params object[] lArgs)
    {
        // A null wait yielded lFrames times waits one frame each time.
        Schedule(lBehaviour, lMethod, null, lFrames, lArgs);
    }

    public static void CancelInvokeFF(this MonoBehaviour lBehaviour, string lMethod)
    {
        List<PendingCall> lCalls;
        if (s_Pending.TryGetValue(lBehaviour, out lCalls))
        {
            // FindAll returns a copy, so removing from lCalls inside the loop is allowed.
            foreach (PendingCall lCall in lCalls.FindAll(c => c.m_Method == lMethod))
            {
                lCalls.Remove(lCall);
                lBehaviour.StopCoroutine(lCall.m_Coroutine);
            }
        }
    }

    public static bool CheckInvokeFF(this MonoBehaviour lBehaviour, string lMethod)
    {
        List<PendingCall> lCalls;
        return s_Pending.TryGetValue(lBehaviour, out lCalls) && lCalls.Exists(c => c.m_Method == lMethod);
    }

    private static void Schedule(MonoBehaviour lBehaviour, string lMethod, object lWait, int lWaits, object[] lArgs)
    {
        List<PendingCall> lCalls;
        if (!s_Pending.TryGetValue(lBehaviour, out lCalls))
        {
            lCalls = new List<PendingCall>();
            s_Pending.Add(lBehaviour, lCalls);
        }
        PendingCall lCall = new PendingCall() { m_Method = lMethod };
        // Added before the coroutine starts, because with zero frames the coroutine runs to its
        // end inside StartCoroutine and must find its record to remove.
        lCalls.Add(lCall);
        lCall.m_Coroutine = lBehaviour.StartCoroutine(CallLater(lBehaviour, lCall, lWait, lWaits, lArgs));
    }

    private static IEnumerator CallLater(MonoBehaviour lBehaviour, PendingCall lCall, object lWait, int lWaits, object[] lArgs)
    {
        for (int i = 0; i < lWaits; i++)
        {
            yield return lWait;
        }
        // Removed before the call, so the running method is no longer pending and may schedule
        // itself again.
        s_Pending[lBehaviour].Remove(lCall);
        for (System.Type lType = lBehaviour.GetType(); lType != null; lType = lType.BaseType)
        {
            // DeclaredOnly while walking base types finds private base methods too, with the most
            // derived class searched first; only the name and parameter count are matched, and the
            // first match runs.
            foreach (MethodInfo lMethod in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (lMethod.Name == lCall.m_Method && lMethod.GetParameters().Length == lArgs.Length)
                {
                    lMethod.Invoke(lBehaviour, lArgs);
                    yield break;
                }
            }
        }
        Debug.LogError(string.Format("[InvokeFF] {0} has no method {1}", lBehaviour.GetType().Name, lCall.m_Method));
    }
}
