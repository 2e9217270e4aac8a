// Stand-in for the engine's base object: names, instance ids, the "destroyed object equals null"
// rule, deferred and immediate destruction, cloning and scene-wide lookups.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID = 1;

        readonly int m_InstanceID = s_NextInstanceID++;
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool lANull = IsNull(a), lBNull = IsNull(b);
            if (lANull || lBNull)
            {
                return lANull && lBNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            Object lOther = other as Object;
            if (other != null && (object)lOther == null)
            {
                return false;
            }
            return this == lOther;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored, and any object not already destroyed is marked
        /// destroyed at once. Unity refuses to destroy an asset, and logs an error, unless this is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        /// <summary>Called on a fresh copy made by Instantiate, once its fields are copied, so that
        /// it can take its own copies of state it must not share with the original.</summary>
        internal virtual void AfterClone()
        {
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject lGameObject = target as GameObject;
            if ((object)lGameObject == null && target is Component)
            {
                lGameObject = ((Component)target).gameObject;
            }
            if (lGameObject != null)
            {
                lGameObject.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object lClone = Cloner.Clone(original, lTransform =>
            {
                lTransform.position = position;
                lTransform.rotation = rotation;
            });
            return lClone;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object lObject in Engine.ActiveObjects(type))
            {
                return lObject;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> lFound = new List<T>();
            foreach (Object lObject in Engine.ActiveObjects(typeof(T)))
            {
                lFound.Add((T)lObject);
            }
            return lFound.ToArray();
        }
    }
}
