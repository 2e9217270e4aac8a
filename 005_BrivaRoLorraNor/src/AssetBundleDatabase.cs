/*
 * Holds the serialized list of bundle descriptions and finds one either by full name or by name
 * plus variant. While playing, the name and variant lookup uses a two-level dictionary built on
 * the first call; outside play it scans the array each time. Each AssetBundleInfo moves its legacy
 * module names into ModuleInfo entries when Unity deserializes it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace BrivaRo.LorraNor
{
    public class AssetBundleDatabase : ScriptableObject
    {
        public AssetBundleInfo[] assetBundles = new AssetBundleInfo[0];

        /// <summary>
        /// Outer key is Name and inner key is the sanitized Variant. It stays null until the first
        /// lookup made while playing, and is then reused for every later call.
        /// </summary>
        Dictionary<string, Dictionary<string, AssetBundleInfo>> assetBundlesByNameAndVariant;

        /// <summary>
        /// Linear scan comparing FullName, so a bundle named ui with variant hd matches only ui.hd;
        /// returns the first match or null.
        /// </summary>
        public AssetBundleInfo FindBundleInfoFullName(string fullName)
        {
            for (int i = 0; i < assetBundles.Length; i++)
            {
                if (assetBundles[i].FullName == fullName)
                {
                    return assetBundles[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Maps null to the empty string so null and empty variants share one dictionary key.
        /// </summary>
        string SanitizeVariant(string variant)
        {
            if (string.IsNullOrEmpty(variant))
            {
                return "";
            }
            return variant;
        }

        void ConstructBundleDictionary()
        {
            assetBundlesByNameAndVariant = new Dictionary<string, Dictionary<string, AssetBundleInfo>>();
            for (int i = 0; i < assetBundles.Length; i++)
            {
                var info = assetBundles[i];
                Dictionary<string, AssetBundleInfo> assetBundlesByVariant;
                if (!assetBundlesByNameAndVariant.TryGetValue(info.Name, out assetBundlesByVariant))
                {
                    assetBundlesByVariant = new Dictionary<string, AssetBundleInfo>();
                    assetBundlesByNameAndVariant.Add(info.Name, assetBundlesByVariant);
                }

                string variant = SanitizeVariant(info.Variant);

                // The first entry for a name and variant wins; later duplicates are logged and
                // left out of the dictionary.
                if (!assetBundlesByVariant.ContainsKey(variant))
                {
                    assetBundlesByVariant.Add(variant, assetBundles[i]);
                }
                else
                {
                    Debug.LogError("Did not expect duplicate bundle info for Name:" + info.Name + " and variant:" + variant);
                }

            }
        }

        public AssetBundleInfo FindBundleInfoNameVariant(string name, string variant)
        {
            // Outside play the array is scanned on every call, so edits to assetBundles are seen
            // at once.
            if (Application.isPlaying)
            {
                if (assetBundlesByNameAndVariant == null)
                {
                    ConstructBundleDictionary();
                }

                variant = SanitizeVariant(variant);

                Dictionary<string, AssetBundleInfo> assetBundlesByVariant;
                AssetBundleInfo leastMatchingInfo;
                if (assetBundlesByNameAndVariant.TryGetValue(name, out assetBundlesByVariant) &&
                    assetBundlesByVariant.TryGetValue(variant, out leastMatchingInfo))
                {
                    return leastMatchingInfo;
                }

                return null;
            }
            for (int i = 0; i < assetBundles.Length; i++)
            {
                if (assetBundles[i].Name == name)
                {
                    // Null and empty variants count as equal here, matching what SanitizeVariant
                    // does on the dictionary path.
                    if ((string.IsNullOrEmpty(assetBundles[i].Variant) && string.IsNullOrEmpty(variant)) || assetBundles[i].Variant == variant)
                    {
                        return assetBundles[i];
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A concrete non-generic subclass, which Unity's serializer needs before a UnityEvent carrying
    /// AssetBundleInfo can be saved and shown in the inspector.
    /// </summary>
    [Serializable]
    public class AssetBundleEvent : UnityEvent<AssetBundleInfo>
    {
    }

    [Serializable]
    public class AssetBundleInfo : ISerializationCallbackReceiver
    {
        public string Name;
        public string Variant;
        /// <summary>
        /// Legacy list of module type names, kept serialized only so old data can be read and moved
        /// into EnabledModuleInfo.
        /// </summary>
        [HideInInspector]
        [Obsolete("Use Enabled module array instead.")]
        [SerializeField]
        string[] EnabledModules;


        public string FullName
        {
            get
            {
                // Example: Name ui with Variant hd gives ui.hd; a null or empty Variant gives just
                // ui.
                if (!string.IsNullOrEmpty(Variant))
                {
                    return string.Format("{0}.{1}", Name, Variant);
                }
                return Name;
            }
        }

        public bool IsLocal = false;

        [HideInInspector]
        public string[] BundlePaths = new string[0];

        public int AssetVersion;

        public AssetBundleEvent PreBuild;
        public AssetBundleEvent PostBuild;

        public ModuleInfo[] EnabledModuleInfo;

        [HideInInspector]
        public bool consistent;

        /// <summary>
        /// Marked NonSerialized, so this flag is lost whenever the object is reloaded.
        /// </summary>
        [HideInInspector]
        [NonSerialized]
        public bool addedInEditorWindow;

        public void OnAfterDeserialize()
        {
            // Each legacy string becomes a ModuleInfo with that EditorTypeName, replacing any
            // existing EnabledModuleInfo, so two strings give a two-element array. The legacy
            // field is then nulled so the copy does not repeat on this instance.
            if (EnabledModules != null && EnabledModules.Length > 0)
            {
                EnabledModuleInfo = new ModuleInfo[EnabledModules.Length];
                for (int i = 0; i < EnabledModules.Length; i++)
                {
                    EnabledModuleInfo[i] = new ModuleInfo() { EditorTypeName = EnabledModules[i] };
                }

                EnabledModules = null;
            }
        }

        public void OnBeforeSerialize()
        {
        }
    }
}
