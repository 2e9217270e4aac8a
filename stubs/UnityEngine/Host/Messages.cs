// The engine stand-in's calls by method name (messages such as Awake and Update, SendMessage,
// Invoke, StartCoroutine by name): private methods and base classes included, exceptions logged.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Host
{
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        /// <summary>The most derived method of that name taking that many arguments, or null.</summary>
        public static MethodInfo Find(Type lType, string lName, int lArgumentCount)
        {
            string lKey = lType.AssemblyQualifiedName + ":" + lName + ":" + lArgumentCount;
            MethodInfo lFound;
            if (s_Cache.TryGetValue(lKey, out lFound))
            {
                return lFound;
            }
            for (Type lSearch = lType; lSearch != null && lFound == null; lSearch = lSearch.BaseType)
            {
                foreach (MethodInfo lMethod in lSearch.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lMethod.Name == lName && lMethod.GetParameters().Length == lArgumentCount && !lMethod.ContainsGenericParameters)
                    {
                        lFound = lMethod;
                        break;
                    }
                }
            }
            s_Cache[lKey] = lFound;
            return lFound;
        }

        public static object Call(MonoBehaviour lTarget, string lName)
        {
            MethodInfo lMethod = Find(lTarget.GetType(), lName, 0);
            return lMethod == null ? null : Invoke(lTarget, lMethod, null);
        }

        /// <summary>Calls the method with the value, or without it if it takes none; false if there is none.</summary>
        public static bool Send(MonoBehaviour lTarget, string lName, object lValue)
        {
            MethodInfo lMethod = Find(lTarget.GetType(), lName, 1);
            if (lMethod != null)
            {
                Invoke(lTarget, lMethod, new[] { lValue });
                return true;
            }
            lMethod = Find(lTarget.GetType(), lName, 0);
            if (lMethod != null)
            {
                Invoke(lTarget, lMethod, null);
                return true;
            }
            return false;
        }

        static object Invoke(MonoBehaviour lTarget, MethodInfo lMethod, object[] lArguments)
        {
            try
            {
                return lMethod.Invoke(lTarget, lArguments);
            }
            catch (TargetInvocationException lException)
            {
                Debug.LogException(lException.InnerException, lTarget);
            }
            catch (ArgumentException lException)
            {
                Debug.LogException(lException, lTarget);
            }
            return null;
        }
    }
}
