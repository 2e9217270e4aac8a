// Stand-in for the engine's asset bundles. A bundle here is a folder, or that folder packed in a
// zip file (a bundle downloaded is one file): its files are its assets, read as Resources reads
// them, and named by their path inside it (with or without extension). The manifest is an
// AssetBundleManifest.asset file in the manifest bundle's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        string m_Folder;
        bool m_Unpacked;
        readonly List<Object> m_LoadedAssets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            AssetBundle lBundle = new AssetBundle();
            lBundle.m_Folder = path;
            if (File.Exists(path))
            {
                lBundle.m_Folder = Path.Combine(Path.GetTempPath(), "AssetBundles", Guid.NewGuid().ToString("N"));
                lBundle.m_Unpacked = true;
                try
                {
                    ZipFile.ExtractToDirectory(path, lBundle.m_Folder);
                }
                catch (InvalidDataException)
                {
                    lBundle.m_Folder = path;
                }
            }
            if (!Directory.Exists(lBundle.m_Folder))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            lBundle.name = Path.GetFileName(path);
            return lBundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest lRequest = new AssetBundleCreateRequest();
            int lStartFrame = Time.frameCount;
            AssetBundle lBundle = null;
            bool lLoaded = false;
            // The bundle is read all at once the first time m_IsDone is checked on a later frame,
            // not in the background as in the engine; until then assetBundle gives null.
            lRequest.m_IsDone = () =>
            {
                if (!lLoaded && Time.frameCount > lStartFrame)
                {
                    lLoaded = true;
                    lBundle = LoadFromFile(path);
                }
                return lLoaded;
            };
            lRequest.m_Bundle = () => lRequest.isDone ? lBundle : null;
            return lRequest;
        }

        IEnumerable<string> Files(string lName)
        {
            foreach (string lFile in Directory.GetFiles(m_Folder, "*", SearchOption.AllDirectories))
            {
                string lRelative = Path.GetRelativePath(m_Folder, lFile).Replace('\\', '/');
                string lWithoutExtension = Path.ChangeExtension(lRelative, null);
                if (lName == null || string.Equals(lName, lRelative, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(lName, lWithoutExtension, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(lName, Path.GetFileName(lWithoutExtension), StringComparison.OrdinalIgnoreCase))
                {
                    yield return lFile;
                }
            }
        }

        List<Object> Load(string lName, Type lType)
        {
            List<Object> lFound = new List<Object>();
            foreach (string lFile in Files(lName))
            {
                Object lAsset = Resources.LoadFile(lFile);
                if (lAsset != null && lType.IsInstanceOfType(lAsset))
                {
                    lFound.Add(lAsset);
                    m_LoadedAssets.Add(lAsset);
                }
            }
            return lFound;
        }

        public Object LoadAsset(string name, Type type)
        {
            List<Object> lFound = Load(name, type);
            return lFound.Count > 0 ? lFound[0] : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            // Assets are read during this call, and only the done flag waits for the next frame,
            // whereas the engine loads them in the background.
            return new AssetBundleRequest(Load(name, type).ToArray(), Time.frameCount);
        }

        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            return new AssetBundleRequest(Load(null, type).ToArray(), Time.frameCount);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object lAsset in m_LoadedAssets)
                {
                    Resources.UnloadAsset(lAsset);
                    lAsset.m_Destroyed = true;
                }
            }
            m_LoadedAssets.Clear();
            if (m_Unpacked)
            {
                Directory.Delete(m_Folder, true);
            }
            m_Destroyed = true;
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal Func<AssetBundle> m_Bundle;

        public AssetBundle assetBundle
        {
            get { return m_Bundle(); }
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] m_Assets;

        internal AssetBundleRequest(Object[] assets, int startFrame)
        {
            m_Assets = assets;
            m_IsDone = () => Time.frameCount > startFrame;
        }

        public Object asset
        {
            get { return isDone && m_Assets.Length > 0 ? m_Assets[0] : null; }
        }

        public Object[] allAssets
        {
            get { return isDone ? m_Assets : new Object[0]; }
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        [SerializeField]
        string[] m_AssetBundles = new string[0];

        public string[] GetAllAssetBundles()
        {
            return (string[])m_AssetBundles.Clone();
        }
    }
}
