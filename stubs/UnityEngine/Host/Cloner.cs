// The engine stand-in's Instantiate: clones a whole hierarchy with every component's saved
// fields, remapping references that point inside it, names the copy "(Clone)" and wakes it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Host
{
    internal static class Cloner
    {
        public static Object Clone(Object lOriginal, Action<Transform> lPlace)
        {
            if (Object.IsNull(lOriginal))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component lComponent = lOriginal as Component;
            GameObject lGameObject = (lOriginal as GameObject) ?? (lComponent != null ? lComponent.gameObject : null);
            if (lGameObject == null)
            {
                Object lCopy = (Object)Activator.CreateInstance(lOriginal.GetType(), true);
                CopyEngineFields(lOriginal, lCopy, o => o);
                lCopy.AfterClone();
                Serializer.CopyFields(lOriginal, lCopy, o => o);
                lCopy.name = lOriginal.name + "(Clone)";
                return lCopy;
            }

            Dictionary<Object, Object> lMap = new Dictionary<Object, Object>();
            GameObject lClone = null;
            Engine.BeginBuild();
            try
            {
                lClone = CreateHierarchy(lGameObject, null, lMap);
                lClone.name = lGameObject.name + "(Clone)";
                lClone.transform.position = lGameObject.transform.position;
                lClone.transform.rotation = lGameObject.transform.rotation;
                Func<Object, Object> lRemap = o =>
                {
                    Object lMapped;
                    return lMap.TryGetValue(o, out lMapped) ? lMapped : o;
                };
                foreach (KeyValuePair<Object, Object> lPair in lMap)
                {
                    if (lPair.Key is Component && !(lPair.Key is Transform))
                    {
                        CopyEngineFields(lPair.Key, lPair.Value, lRemap);
                        lPair.Value.AfterClone();
                        Serializer.CopyFields(lPair.Key, lPair.Value, lRemap);
                        SceneReferences.CopySavedEmpty((Component)lPair.Key, (Component)lPair.Value);
                    }
                }
                if (lPlace != null)
                {
                    lPlace(lClone.transform);
                }
            }
            finally
            {
                Engine.EndBuild(lClone);
            }
            return lComponent != null ? lMap[lComponent] : lClone;
        }

        static GameObject CreateHierarchy(GameObject lSource, Transform lParent, Dictionary<Object, Object> lMap)
        {
            GameObject lCopy = new GameObject(lSource.name);
            lCopy.m_ActiveSelf = lSource.m_ActiveSelf;
            lCopy.layer = lSource.layer;
            lCopy.tag = lSource.tag;
            if (lParent != null)
            {
                lCopy.transform.SetParentRaw(lParent);
            }
            lCopy.transform.localPosition = lSource.transform.localPosition;
            lCopy.transform.localRotation = lSource.transform.localRotation;
            lCopy.transform.localScale = lSource.transform.localScale;
            lMap[lSource] = lCopy;
            lMap[lSource.transform] = lCopy.transform;
            foreach (Component lComponent in lSource.m_Components)
            {
                if (!(lComponent is Transform) && !lComponent.m_Destroyed)
                {
                    Component lNew = (Component)Activator.CreateInstance(lComponent.GetType(), true);
                    lNew.m_GameObject = lCopy;
                    lCopy.m_Components.Add(lNew);
                    Engine.Register(lNew);
                    lMap[lComponent] = lNew;
                }
            }
            foreach (Transform lChild in lSource.transform.m_Children)
            {
                CreateHierarchy(lChild.m_GameObject, lCopy.transform, lMap);
            }
            return lCopy;
        }

        /// <summary>Engine components keep their state in plain fields: copy them all, pointing
        /// references to objects (and arrays of them, such as bones) at their copies.</summary>
        static void CopyEngineFields(Object lSource, Object lTarget, Func<Object, Object> lRemap)
        {
            for (Type lType = lSource.GetType(); lType != null && lType != typeof(Component) && lType != typeof(Object); lType = lType.BaseType)
            {
                if (lType.Assembly != typeof(Object).Assembly || lType == typeof(MonoBehaviour))
                {
                    continue;
                }
                foreach (FieldInfo lField in lType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lField.IsInitOnly)
                    {
                        continue;
                    }
                    object lValue = lField.GetValue(lSource);
                    if (lValue is Object)
                    {
                        lValue = lRemap((Object)lValue);
                    }
                    else if (lValue is Object[])
                    {
                        Object[] lArray = (Object[])((Object[])lValue).Clone();
                        for (int i = 0; i < lArray.Length; i++)
                        {
                            lArray[i] = (object)lArray[i] == null ? null : lRemap(lArray[i]);
                        }
                        lValue = lArray;
                    }
                    lField.SetValue(lTarget, lValue);
                }
            }
        }
    }
}
