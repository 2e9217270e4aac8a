// Stand-in for the engine's MonoBehaviour: script components with coroutines and timed
// invocation by method name; the frame loop (Engine) calls their messages.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.Host;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo lMethod = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (lMethod == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator lRoutine = (IEnumerator)lMethod.Invoke(this, value == null ? null : new[] { value });
            return StartCoroutine(lRoutine, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine lCoroutine = new Coroutine(this, routine, methodName);
            Engine.StartCoroutine(lCoroutine);
            return lCoroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(this, c => c.m_Root == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, c => c.m_MethodName == methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutines(this, c => c == routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvokes(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly System.Collections.Generic.Stack<IEnumerator> m_Stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object m_Waiting;
        internal int m_YieldFrame;
        internal float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction, IYieldWait
    {
        /// <summary>
        /// Unless another delegate replaces this, the operation counts as done at once and
        /// `progress` reads 1, whereas Unity's real operations finish over time.
        /// </summary>
        internal Func<bool> m_IsDone = () => true;
        internal Func<float> m_Progress;

        public bool isDone
        {
            get { return m_IsDone(); }
        }

        public float progress
        {
            get { return m_Progress != null ? m_Progress() : (isDone ? 1f : 0f); }
        }

        public int priority { get; set; }

        /// <summary>
        /// Only stored in this stub, since `isDone` and `progress` never read it, unlike Unity,
        /// where false holds a scene load at progress 0.9 with `isDone` false until it is set back
        /// to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        bool IYieldWait.IsDone
        {
            get { return isDone; }
        }
    }
}
