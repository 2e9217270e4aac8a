using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using EvneDor.StaticDataAPI.SelnoRelStaticDataCache;

namespace EvneDor.StaticDataAPI.StaticDataManager
{
    /// <summary>
    /// Manages and coordinates a single unit of static data.
    /// Add one of these to any scene GameObject and set it up correctly to access static data.
    /// </summary>
    public class StaticDataManager : MonoBehaviour
    {
        /// <summary>
        /// Collection class for static data managers. 
        /// </summary>
        [DefaultMember("Item")]
        public class ManagerCollection
        {
            private Dictionary<string, StaticDataManager> m_ActiveManagers = new Dictionary<string, StaticDataManager>();

            /// <summary>
            /// Contains the specified manager.
            /// </summary>
            /// <returns><c>true</c>, if the manager already exists, <c>false</c> otherwise.</returns>
            /// <param name="lManager">The manager to look for.</param>
            public bool ContainsValue(StaticDataManager lManager)
            {
                return m_ActiveManagers.ContainsValue(lManager);
            }

            /// <summary>
            /// Add the specified manager, if a named instance of that manager doesn't already exist.
            /// </summary>
            /// <param name="lName">Name of the manager to store.</param>
            /// <param name="lManager">The manager to store.</param>
            public void Add(string lName, StaticDataManager lManager)
            {
                if (!m_ActiveManagers.ContainsKey(lName) && !m_ActiveManagers.ContainsValue(lManager))
                    m_ActiveManagers[lName] = lManager;
            }

            /// <summary>
            /// Removes the manager with the supplied name, if it exists.
            /// </summary>
            /// <param name="lName">The manager name.</param>
            public void Remove(string lName)
            {
                m_ActiveManagers.Remove(lName);
            }
        }

        /// <summary>
        /// The name of the locally known variant of the staticdata the game uses.
        /// If the key was placed on the server with a different name, a warning message will appear asking to bump the local name up.
        /// Setting the local name to the variant currently placed on the server with no data changes removes the warning.
        /// </summary>
        [SerializeField]
        private string m_VariantName = "Default";
        [SerializeField]
        private string m_ManagerName;
        /// <summary>
        /// The name of the static data document we wish to use from the server.
        /// </summary>
        [SerializeField]
        private string m_DocumentName;
        /// <summary>
        /// The name of the SelnoRelter we wish to use (you can usually find these on a central game object somewhere in your games 'basic init' scene).
        /// </summary>
        [SerializeField]
        private string m_SelnoRelterName;
        /// <summary>
        /// Should this StaticData manager automatically check for updates at startup, or wait until you request the data.
        /// </summary>
        [SerializeField]
        private bool m_UpdateRequestOnStart;
        /// <summary>
        /// Holds the managers as named key/values
        /// </summary>
        /// <remarks>Managers add and remove themselves as they start or are destroyed</remarks>
        private static ManagerCollection m_Managers = new ManagerCollection();
        /// <summary>
        /// Accessor for full list of managers.
        /// </summary>
        /// <value>The object containing the collection of managers.</value>
        public static ManagerCollection Managers
        {
            get { return m_Managers; }
        }
        /// <summary>
        /// The SelnoRelStaticData object that is received from the SelnoRel server and cached locally.
        /// </summary>
        private SelnoRelStaticDataCache.SelnoRelStaticDataCache m_Data;
        /// <summary>
        /// Gets the primary static data object, containing all static data.
        /// </summary>
        /// <value>The data container.</value>
        public SelnoRelStaticDataCache.SelnoRelStaticDataCache Data { get { return m_Data; } }

        void Start()
        {
            // Register to list of Managers
            if (!Managers.ContainsValue(this))
            {
                Managers.Add(m_ManagerName, this);
            }
            else
            {
                Debug.LogError("Duplicate name detected for StaticDataManager > '" + m_ManagerName + "'. Ensure your managers have unique names or you may get the wrong manager back at runtime when requesting it.");
            }
            // Construct the static data object
            m_Data = new SelnoRelStaticDataCache.SelnoRelStaticDataCache(SelnoRelterManager.Instance[m_SelnoRelterName], m_DocumentName, m_VariantName);
            // Start the checks for updated static data.
            if (m_UpdateRequestOnStart)
            {
                m_Data.GetLatestStaticData((lError, lData) =>
                {
                    if (lError == null)
                    {
                        Debug.Log("Data recieved.");
                    }
                    else
                    {
                        Debug.LogError("Error getting data: " + lError.message);
                    }
                });
            }
        }

        /// <summary>
        /// On destruction, we remove ourselves from the manager list.
        /// </summary>
        void OnDestroy()
        {
            if (Managers.ContainsValue(this))
            Managers.Remove(m_ManagerName);
        }

    }
}
