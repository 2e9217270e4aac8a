/*
 * Sets up and owns the named server connections listed in a definitions asset, as a single manager
 * object that survives scene loads. On first access or in Awake, _Init reads build settings
 * through reflection, or falls back to defaults. It then makes sure a request spool component
 * exists, loads the definitions asset from Resources and initializes each entry with the version,
 * build type, encryption flag and dev or live seeds. After that, Update ticks every connection
 * each frame, OnDestroy destroys them, and GetSelnoRelter or the indexer find them by name.
 */
using UnityEngine;
using System.Reflection;
using System;

namespace EvneDor
{
	public class SelnoRelterManager : MonoBehaviour
	{
		private static SelnoRelterManager m_Instance;
		/// <summary>
		/// Finds a manager already in the scene, or creates a new GameObject with one. While
		/// initialization hasn't completed (for example, the asset failed to load), every access
		/// calls _Init again and logs the error again.
		/// </summary>
		public static SelnoRelterManager Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = FindObjectOfType<SelnoRelterManager>() ?? new GameObject("SelnoRel").AddComponent<SelnoRelterManager>();

				if (!m_Instance.m_Initialized)
					m_Instance._Init();

				return m_Instance;
			}
		}
        
        private bool m_UseEncryption;
        private string m_ClientBuildType;
        private string m_AppVersion;
        private bool m_UseDevServer;
        private bool m_Initialized = false;
        private bool m_Encrypt = false;
        
        public string ClientBuildType { get { return m_ClientBuildType; } private set { m_ClientBuildType = value; } }
        public string AppVersion { get { return m_AppVersion; } private set { m_AppVersion = value; } }

        public bool UsingEncryption
        {
            get { return m_UseEncryption; }
            // Pushes the new flag to each connection already created. During _Init this runs
            // before any connection exists, so those connections get the value through Init
            // instead.
            set
            {
                m_UseEncryption = value;

                // We guard against being passed a null connections asset as the user won't be able to assign one in such cases
                if (m_SelnorelConnections != null && m_SelnorelConnections.SelnoRelters != null)
                {
                    // Go through every connection, if it exists, set its encryption state now
                    for (int i = 0; i < m_SelnorelConnections.SelnoRelters.Length; i++)
                    {
                        if (m_SelnorelConnections.SelnoRelters[i].m_SelnoRelter != null)
                        {
                            m_SelnorelConnections.SelnoRelters[i].m_SelnoRelter.EncryptionEnabled = m_UseEncryption;
                        }
                    }
                }
            }
        }

        public bool UseDevServer { get { return m_UseDevServer; } private set { m_UseDevServer = value; } }
        public string ServerType
        {
            get
            {
                return UseDevServer ? "Dev" : "Live";
            }
        }
        
		[SerializeField]
		private SelnoRelterDefinitions m_SelnorelConnections;

        /// <summary>
        /// Same lookup as GetSelnoRelter: a null or empty name gives the first entry, and an
        /// unknown name gives null.
        /// </summary>
        public AuthenticatedSelnoRelter this[string lName]
        {
            get
            {
                return GetSelnoRelter(lName);
            }
        }
        
        private void Awake()
		{
			// The first manager to wake becomes the instance. A later duplicate destroys its own
			// GameObject, not the existing one.
			if (m_Instance == null)
			{
				m_Instance = this;
				_Init();
			}
			else if (this != m_Instance)
			{
				Debug.Log("SelnoRelterManager already exists. Destroying new duplicate.");
				Destroy(gameObject);
			}
		}

		private void Update()
		{
			if (m_Initialized)
			{
				// Each entry's m_SelnoRelter can be called here because m_Initialized only becomes
				// true after the loop in _Init has run Init on every entry.
				if (m_SelnorelConnections != null && m_SelnorelConnections.SelnoRelters.Length > 0)
				{
					for (int i = 0; i < m_SelnorelConnections.SelnoRelters.Length; i++)
					{
						m_SelnorelConnections.SelnoRelters[i].m_SelnoRelter.Update();
					}
				}
			}
		}

		private void OnDestroy()
		{
			Debug.LogWarning("SelnoRelterManager is being destroyed, cleaning up associated SelnoRelters.");

			if (m_Initialized && m_SelnorelConnections != null && m_SelnorelConnections.SelnoRelters.Length > 0)
			{
				for (int i = 0; i < m_SelnorelConnections.SelnoRelters.Length; i++)
				{
					Debug.LogWarning("Destroying SelnoRelter: " + m_SelnorelConnections.SelnoRelters[i].Name);
					m_SelnorelConnections.SelnoRelters[i].m_SelnoRelter.Destroy();
				}
			}
        }

		private void _Init()
        {
			// Runs before the guard, so the object is kept across scene loads even when
			// initialization fails.
			DontDestroyOnLoad(gameObject);

            if (!m_Initialized)
            {
                // Try locating our BuildConfig class in every available assembly until we can, then use it to configure SelnoRel
                bool lSuccess = false;
                // Uses the first type named BuildConfig that has a public static GetData(string);
                // a BuildConfig without it is skipped. Every setting comes back as a string, and
                // bool.Parse throws unless the value reads true or false, ignoring case.
                foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type lBuildConfigType = lAssembly.GetType("BuildConfig");
                    if (lBuildConfigType != null)
                    {
                        MethodInfo lGetMethod = lBuildConfigType.GetMethod("GetData");
                        if (lGetMethod != null)
                        {
                            ClientBuildType = lGetMethod.Invoke(null, new object[] { "ClientBuildType" }) as string;
                            UseDevServer = bool.Parse(lGetMethod.Invoke(null, new object[] { "SelnoRelUseDevServer" }) as string);
                            AppVersion = lGetMethod.Invoke(null, new object[] { "AppVersion" }) as string;
                            UsingEncryption = bool.Parse(lGetMethod.Invoke(null, new object[] { "SelnoRelUseEncryption" }) as string);

                            lSuccess = true;
                            break;
                        }
                    }
                }

                if(!lSuccess)
                {
                    Debug.LogError("Unable to locate BuildConfig.GetData in any available assembly, selnorel will initialize with default settings.");
                    // Without BuildConfig the dev seeds are used. Encryption keeps its current
                    // value, which is false on a fresh manager.
                    UseDevServer = true;
                    ClientBuildType = "Default";
                    AppVersion = "0.0.0";
                }

                // Reuses any spool already in the scene, otherwise adds one to this GameObject so
                // it shares the manager's lifetime.
                SelnoRelWWWSpool lFns = GameObject.FindObjectOfType<SelnoRelWWWSpool>();
                if(lFns == null)
                {
                    lFns = gameObject.AddComponent<SelnoRelWWWSpool>();
                }

				// Resources.Load needs the asset under a Resources folder with exactly this name.
				m_SelnorelConnections = Resources.Load<SelnoRelterDefinitions>(SelnoRelterDefinitions.ASSET_NAME);

                if (m_SelnorelConnections == null)
                {
                    Debug.LogError("Error loading SelnoRelterDefinitions asset, ensure definitions asset exists in editor: " + SelnoRelterDefinitions.EDITOR_FULL_PATH);
                }
                else
                {
                    for (int i = 0; i < m_SelnorelConnections.SelnoRelters.Length; i++)
                    {
                        // AppVersion goes in as the client version, and UseDevServer picks
                        // DevSeedAddresses over LiveSeedAddresses.
                        m_SelnorelConnections.SelnoRelters[i].Init(this, AppVersion, ClientBuildType, UsingEncryption, UseDevServer);
                    }

                    // Set only after every entry is initialized, so Update, OnDestroy and lookups
                    // never see a half-built list.
                    m_Initialized = true;

                    Debug.Log("[SelnoRelterManager] Initialization complete, SelnoRelter count = " + m_SelnorelConnections.SelnoRelters.Length);
                }
			}
        }

        /// <summary>
		/// Retrieves an initialized selnorelter stored within this manager.
		/// 
		/// If the passed name parameter is null, the first selnorelter is returned.
        /// 
        /// If the passed name cannot be found, or if no selnorelters are currently initialized and stored within this manager, then null is returned.
        /// </summary>
		/// <param name="lName"></param>
		/// <returns></returns>
		public AuthenticatedSelnoRelter GetSelnoRelter(string lName = null)
		{
			// Returns null rather than triggering initialization, unlike the Instance getter.
			if (!m_Initialized)
			{
				Debug.LogWarning("Attempting to get SelnoRelter before they have been initialized. Wait until Initialized.");
				return null;
			}

			if (m_SelnorelConnections.SelnoRelters.Length > 0)
			{
                // If a name isn't passed then return the first element as a default
				if (string.IsNullOrEmpty(lName))
					return m_SelnorelConnections.SelnoRelters[0].m_SelnoRelter;

				// Search for a selnorelter of the matching name
				for (int i = 0; i < m_SelnorelConnections.SelnoRelters.Length; i++)
				{
					// Case-sensitive exact match; if two entries share a name, the first one in
					// the asset wins.
					if (m_SelnorelConnections.SelnoRelters[i].Name.Equals(lName))
						return m_SelnorelConnections.SelnoRelters[i].m_SelnoRelter;
				}
			}
            
            // Return null if no selnorelter was found for the passed arguments
			return null;
		}
        
	}
}
