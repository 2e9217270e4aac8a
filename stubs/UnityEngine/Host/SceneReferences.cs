// The host's one rule for the references a scene or prefab would have set in the editor: a saved
// field of a GameObject or component type that is still empty gets the scene's own instance of
// that type (a manager, a screen, the camera) where the start registered one, else a blank
// placeholder: a new child object, named "<owner>.<field>", with that component (a prefab, outside
// the scene, where the field's name says it is one); the data a placeholder of some class needs
// comes from Resources/Scene/<class>.prefab when one ships (as does a named object's that the
// start makes). An empty field of a ScriptableObject type gets Resources/Scene/<class>.asset, else
// a blank one; other engine assets a blank one. A field that saved data writes as null stays
// empty, and a {"$scene": path} reference in saved data is pointed at that object of the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Host
{
    public static class SceneReferences
    {
        const int kMaxDepth = 3;
        const string kFolder = "Scene/";

        /// <summary>The scene's own objects that references of their type point at.</summary>
        public static readonly List<Component> SceneInstances = new List<Component>();

        /// <summary>Whether prefabs read from Resources get the rule too (once the scene is up).</summary>
        public static bool FillAssets;

        static readonly HashSet<Component> s_Filled = new HashSet<Component>();

        public static void Reset()
        {
            SceneInstances.Clear();
            s_Filled.Clear();
            s_Links.Clear();
            FillAssets = false;
        }

        /// <summary>The scene's copy of the data that ships for a class or a named object, or null.</summary>
        public static GameObject CreateFromData(string lName)
        {
            GameObject lData = Resources.Load<GameObject>(kFolder + lName);
            if (lData == null)
            {
                return null;
            }
            GameObject lCopy = (GameObject)Cloner.Clone(lData, null);
            lCopy.name = lData.name;
            return lCopy;
        }

        /// <summary>Inert stand-ins for references to the scene's objects read before the scene was
        /// up, with the paths they name.</summary>
        static readonly Dictionary<GameObject, string> s_Links = new Dictionary<GameObject, string>();

        /// <summary>A saved reference to an object of another root of the scene, written as
        /// {"$scene": "root/child/path"} as a scene file refers across its objects: that object (the
        /// first name a root, inactive ones included) as the field's type, or before the scene is up
        /// an inert stand-in that Fill replaces by it.</summary>
        internal static Object Link(string lPath, Type lType)
        {
            if (FillAssets)
            {
                return FindInScene(lPath, lType);
            }
            GameObject lLink = new GameObject(lPath);
            lLink.m_IsAsset = true;
            Engine.RemoveRoot(lLink);
            s_Links[lLink] = lPath;
            return lType == typeof(GameObject) ? lLink : lLink.GetComponent(lType) ?? lLink.AddComponent(lType);
        }

        static Object FindInScene(string lPath, Type lType)
        {
            int lSlash = lPath.IndexOf('/');
            string lRootName = lSlash < 0 ? lPath : lPath.Substring(0, lSlash);
            foreach (GameObject lRoot in Engine.Roots())
            {
                Transform lFound = lRoot.name != lRootName ? null : lSlash < 0 ? lRoot.transform : lRoot.transform.Find(lPath.Substring(lSlash + 1));
                if (lFound != null)
                {
                    return Prefabs.AsType(lFound.gameObject, lType);
                }
            }
            Debug.LogError("The scene has no object " + lPath);
            return null;
        }

        /// <summary>Points the saved references to the scene under the object at what they name,
        /// those in saved classes and lists of its components too.</summary>
        static void ResolveLinks(GameObject lRoot)
        {
            foreach (Component lComponent in lRoot.GetComponentsInChildren<Component>(true))
            {
                foreach (FieldInfo lField in Serializer.Fields(lComponent.GetType()))
                {
                    object lValue = lField.GetValue(lComponent);
                    object lLinked = Relink(lValue, lField.FieldType, 0);
                    if (!ReferenceEquals(lLinked, lValue))
                    {
                        lField.SetValue(lComponent, lLinked);
                    }
                }
            }
        }

        static object Relink(object lValue, Type lType, int lDepth)
        {
            Object lObject = lValue as Object;
            if (!ReferenceEquals(lObject, null))
            {
                string lPath;
                GameObject lLink = (lObject as GameObject) ?? (lObject is Component ? ((Component)lObject).gameObject : null);
                return lLink != null && s_Links.TryGetValue(lLink, out lPath) ? FindInScene(lPath, lObject is Component ? lObject.GetType() : lType) : lValue;
            }
            Type lElement = lValue == null ? null : lValue.GetType().IsArray ? lValue.GetType().GetElementType() : lValue is IList ? lValue.GetType().GetGenericArguments()[0] : lValue.GetType();
            if (lElement == null || lDepth > kMaxDepth || lElement.IsValueType || lElement == typeof(string) || lElement.Assembly == typeof(Object).Assembly && !typeof(Object).IsAssignableFrom(lElement))
            {
                return lValue;
            }
            IList lList = lValue as IList;
            if (lList != null)
            {
                for (int i = 0; i < lList.Count; i++)
                {
                    lList[i] = Relink(lList[i], lElement, lDepth + 1);
                }
                return lValue;
            }
            foreach (FieldInfo lField in Serializer.Fields(lElement))
            {
                lField.SetValue(lValue, Relink(lField.GetValue(lValue), lField.FieldType, lDepth + 1));
            }
            return lValue;
        }

        /// <summary>Fills every component under the given objects.</summary>
        public static void Fill(IEnumerable<GameObject> lRoots)
        {
            foreach (GameObject lRoot in lRoots)
            {
                Fill(lRoot, 0);
            }
        }

        static readonly HashSet<KeyValuePair<Component, string>> s_SavedEmpty = new HashSet<KeyValuePair<Component, string>>();

        /// <summary>Marks a field that a prefab's data saves as null: the rule leaves it empty.</summary>
        internal static void SavedEmpty(Component lComponent, string lField)
        {
            s_SavedEmpty.Add(new KeyValuePair<Component, string>(lComponent, lField));
        }

        /// <summary>A copy of a component keeps the fields its original saves as null empty too.</summary>
        internal static void CopySavedEmpty(Component lOriginal, Component lCopy)
        {
            foreach (KeyValuePair<Component, string> lMark in new List<KeyValuePair<Component, string>>(s_SavedEmpty))
            {
                if (ReferenceEquals(lMark.Key, lOriginal))
                {
                    s_SavedEmpty.Add(new KeyValuePair<Component, string>(lCopy, lMark.Value));
                }
            }
        }

        internal static void FillAsset(GameObject lAsset)
        {
            if (FillAssets)
            {
                Fill(lAsset, 0);
            }
        }

        static void Fill(GameObject lRoot, int lDepth)
        {
            ResolveLinks(lRoot);
            foreach (Component lComponent in lRoot.GetComponentsInChildren<Component>(true))
            {
                if (s_Filled.Add(lComponent) && lComponent.GetType().Assembly != typeof(Object).Assembly)
                {
                    foreach (FieldInfo lField in Serializer.Fields(lComponent.GetType()))
                    {
                        if (lField.FieldType.IsSubclassOf(typeof(Object)) && Object.IsNull((Object)lField.GetValue(lComponent)))
                        {
                            lField.SetValue(lComponent, Resolve(lComponent, lField, lDepth));
                        }
                    }
                }
            }
        }

        static Object Resolve(Component lOwner, FieldInfo lField, int lDepth)
        {
            Type lType = lField.FieldType;
            if (s_SavedEmpty.Contains(new KeyValuePair<Component, string>(lOwner, lField.Name)))
            {
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(lType))
            {
                return lType.IsAbstract ? null : Resources.Load(kFolder + lType.Name, lType) ?? ScriptableObject.CreateInstance(lType);
            }
            if (lType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(lType))
            {
                ConstructorInfo lBlank = lType.IsAbstract ? null : lType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return lBlank == null ? null : (Object)lBlank.Invoke(null);
            }
            if (lType != typeof(Transform))
            {
                Component lInstance = SceneInstances.Find(c => lType.IsInstanceOfType(c) && !Object.IsNull(c));
                if (lInstance != null)
                {
                    return lType == typeof(GameObject) ? lInstance.gameObject : lInstance;
                }
            }
            if (lDepth >= kMaxDepth || lType.IsAbstract || lType == typeof(Component) || lType == typeof(Behaviour) || lType == typeof(MonoBehaviour))
            {
                return null;
            }
            GameObject lObject = (typeof(Component).IsAssignableFrom(lType) ? CreateFromData(lType.Name) : null) ?? new GameObject(lOwner.name + "." + lField.Name);
            if (lField.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                lObject.m_IsAsset = true;
                Engine.RemoveRoot(lObject);
            }
            else
            {
                lObject.transform.SetParentRaw(lOwner.transform);
            }
            Engine.BeginBuild();
            Component lComponent = lType == typeof(GameObject) ? null : lObject.GetComponent(lType) ?? lObject.AddComponent(lType);
            Engine.EndBuild(lObject);
            Fill(lObject, lDepth + 1);
            return lType == typeof(GameObject) ? lObject : lComponent;
        }
    }
}
