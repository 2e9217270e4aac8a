// Stand-in for the engine's GameObject: a named node holding components, with activation that
// runs the components' Awake/OnEnable/OnDisable in the engine's order, and component queries.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        /// <summary>A prefab: kept outside the scene, never woken; its copies are scene objects.</summary>
        internal bool m_IsAsset;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.AddRoot(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type lType in components)
            {
                AddComponent(lType);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted in this stub; Unity throws a UnityException when the tag is not
        /// defined in its tag settings.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            // The strings are compared as they are; Unity logs an error when the tag is not
            // defined in its tag settings.
            return this.tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform lTransform = m_Transform; lTransform != null; lTransform = lTransform.m_Parent)
                {
                    if (!lTransform.m_GameObject.m_ActiveSelf || lTransform.m_GameObject.m_IsAsset)
                    {
                        return false;
                    }
                }
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool lParentActive = m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (lParentActive)
            {
                if (value)
                {
                    Engine.Activate(this);
                }
                else
                {
                    Engine.Deactivate(this);
                }
            }
        }

        /// <summary>
        /// A name with slashes is compared whole against each object's name, so it matches no path;
        /// Unity treats it as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject lRoot in Engine.Roots())
            {
                GameObject lFound = FindActive(lRoot, name);
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return null;
        }

        static GameObject FindActive(GameObject lObject, string name)
        {
            if (!lObject.m_ActiveSelf)
            {
                return null;
            }
            if (lObject.name == name)
            {
                return lObject;
            }
            foreach (Transform lChild in lObject.m_Transform.m_Children)
            {
                GameObject lFound = FindActive(lChild.m_GameObject, name);
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject lObject = new GameObject(type.ToString());
            lObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            lObject.AddComponent<MeshRenderer>();
            // Only a sphere gets a SphereCollider, every other shape a BoxCollider, and the mesh
            // is empty; Unity builds the shape's mesh and gives capsules and cylinders a
            // CapsuleCollider and planes and quads a MeshCollider.
            if (type == PrimitiveType.Sphere)
            {
                lObject.AddComponent<SphereCollider>();
            }
            else
            {
                lObject.AddComponent<BoxCollider>();
            }
            return lObject;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent lRequire in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type lRequired in new[] { lRequire.m_Type0, lRequire.m_Type1 })
                {
                    if (lRequired != null && GetComponent(lRequired) == null)
                    {
                        AddComponent(lRequired);
                    }
                }
            }
            Component lComponent = (Component)Activator.CreateInstance(componentType, true);
            lComponent.m_GameObject = this;
            if (Engine.IsBuilding)
            {
                // Saved data (a scene, a prefab) gives saved fields the serializer's defaults; a
                // component the game adds at run time keeps what its constructor set.
                Serializer.FillDefaults(lComponent);
            }
            m_Components.Add(lComponent);
            Engine.Register(lComponent);
            return lComponent;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component lComponent in m_Components)
            {
                if (!lComponent.m_Destroyed && type.IsInstanceOfType(lComponent))
                {
                    return lComponent;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component lComponent in m_Components)
            {
                if (!lComponent.m_Destroyed && lComponent.GetType().Name == type)
                {
                    return lComponent;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> lFound = new List<T>();
            Collect(this, typeof(T), false, true, lFound);
            return lFound.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] lFound = GetComponentsInChildren<T>(includeInactive);
            return lFound.Length > 0 ? lFound[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> lFound = new List<T>();
            Collect(this, typeof(T), true, includeInactive, lFound);
            return lFound.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> lFound = new List<Component>();
            Collect(this, type, true, includeInactive, lFound);
            return lFound.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform lTransform = m_Transform; lTransform != null; lTransform = lTransform.m_Parent)
            {
                if (lTransform.m_GameObject.activeInHierarchy)
                {
                    T lFound = lTransform.m_GameObject.GetComponent<T>();
                    if (lFound != null)
                    {
                        return lFound;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> lFound = new List<T>();
            for (Transform lTransform = m_Transform; lTransform != null; lTransform = lTransform.m_Parent)
            {
                Collect(lTransform.m_GameObject, typeof(T), false, includeInactive, lFound);
            }
            return lFound.ToArray();
        }

        static void Collect<T>(GameObject lObject, Type type, bool recurse, bool includeInactive, List<T> lFound)
        {
            if (!includeInactive && !lObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component lComponent in lObject.m_Components)
            {
                if (!lComponent.m_Destroyed && type.IsInstanceOfType(lComponent))
                {
                    lFound.Add((T)(object)lComponent);
                }
            }
            if (recurse)
            {
                foreach (Transform lChild in lObject.m_Transform.m_Children.ToArray())
                {
                    Collect(lChild.m_GameObject, type, true, includeInactive, lFound);
                }
            }
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool lReceived = false;
            foreach (Component lComponent in m_Components.ToArray())
            {
                MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
                if (lBehaviour != null && Messages.Send(lBehaviour, methodName, value))
                {
                    lReceived = true;
                }
            }
            if (!lReceived && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            // Each object is sent with DontRequireReceiver, so no error is logged even when
            // nothing in the hierarchy takes the message; Unity, given RequireReceiver, logs one
            // in that case.
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform lChild in m_Transform.m_Children.ToArray())
            {
                lChild.m_GameObject.BroadcastMessage(methodName, parameter, options);
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Engine.Deactivate(this);
            }
            DestroyHierarchy();
            m_Transform.SetParentRaw(null);
            Engine.RemoveRoot(this);
        }

        void DestroyHierarchy()
        {
            foreach (Component lComponent in m_Components.ToArray())
            {
                Engine.DestroyComponent(lComponent);
            }
            foreach (Transform lChild in m_Transform.m_Children.ToArray())
            {
                lChild.m_GameObject.DestroyHierarchy();
            }
            m_Destroyed = true;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }
}
