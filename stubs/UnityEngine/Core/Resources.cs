// Stand-in for the engine's Resources: loads assets by extension-less path from the Resources/
// folder under Application.dataPath (after any folder in Engine.ResourceFolders): text files become
// TextAssets, .asset files (JSON naming their class in "m_Script") become ScriptableObjects,
// .prefab files (JSON, see Host/Prefabs) GameObjects outside the scene (or, loaded as a component
// type, that component of the prefab's root), images become Texture2Ds
// of the image's size, and .anim files (JSON) AnimationClips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Host;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static readonly string[] kTextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".yml" };
        static readonly string[] kImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };

        internal static void ClearCache()
        {
            s_Loaded.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string lFile in Candidates(path))
            {
                // A prefab loaded as a component type gives that component of its root.
                Object lAsset = Prefabs.AsType(LoadFile(lFile), systemTypeInstance);
                if (lAsset != null)
                {
                    return lAsset;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is read at once, before the request is returned, and only isDone waits for
            // a later frame; Unity reads it in the background.
            return new ResourceRequest(Load(path, type), Time.frameCount);
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> lEntry in new List<KeyValuePair<string, Object>>(s_Loaded))
            {
                if (ReferenceEquals(lEntry.Value, assetToUnload))
                {
                    s_Loaded.Remove(lEntry.Key);
                }
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded in this stub, and the cache keeps every asset; Unity frees
            // assets that nothing references any more.
            return new AsyncOperation();
        }

        static IEnumerable<string> Candidates(string lPath)
        {
            List<string> lFolders = new List<string>(Engine.ResourceFolders) { Path.Combine(Engine.DataPath, "Resources") };
            foreach (string lRoot in lFolders)
            {
                string lDirectory = Path.Combine(lRoot, Path.GetDirectoryName(lPath) ?? "");
                if (!Directory.Exists(lDirectory))
                {
                    continue;
                }
                string lName = Path.GetFileName(lPath);
                foreach (string lFile in Directory.GetFiles(lDirectory, lName + ".*"))
                {
                    if (Path.GetFileNameWithoutExtension(lFile) == lName)
                    {
                        yield return lFile;
                    }
                }
            }
        }

        /// <summary>Reads one asset file, once: later loads get the same object until it is unloaded.</summary>
        internal static Object LoadFile(string lFile)
        {
            Object lAsset;
            if (s_Loaded.TryGetValue(lFile, out lAsset))
            {
                return lAsset;
            }
            string lExtension = Path.GetExtension(lFile).ToLowerInvariant();
            if (Array.IndexOf(kTextExtensions, lExtension) >= 0)
            {
                lAsset = new TextAsset(File.ReadAllBytes(lFile));
            }
            else if (lExtension == ".asset")
            {
                lAsset = LoadScriptableObject(File.ReadAllText(lFile));
            }
            else if (lExtension == ".prefab")
            {
                lAsset = Prefabs.Read(File.ReadAllText(lFile), Path.GetFileNameWithoutExtension(lFile));
            }
            else if (Array.IndexOf(kImageExtensions, lExtension) >= 0)
            {
                Texture2D lTexture = new Texture2D(2, 2);
                lTexture.ReadImageSize(File.ReadAllBytes(lFile));
                lAsset = lTexture;
            }
            else if (lExtension == ".anim")
            {
                lAsset = new AnimationClip();
                Serializer.ReadJson(lAsset, File.ReadAllText(lFile));
            }
            if (lAsset != null)
            {
                lAsset.name = Path.GetFileNameWithoutExtension(lFile);
                s_Loaded[lFile] = lAsset;
            }
            return lAsset;
        }

        static Object LoadScriptableObject(string lJson)
        {
            using (JsonDocument lDocument = JsonDocument.Parse(lJson))
            {
                Type lType = FindType(lDocument.RootElement.GetProperty("m_Script").GetString());
                if (lType == null || !typeof(Object).IsAssignableFrom(lType))
                {
                    return null;
                }
                Object lObject = typeof(ScriptableObject).IsAssignableFrom(lType)
                    ? ScriptableObject.CreateInstance(lType)
                    : (Object)Activator.CreateInstance(lType, true);
                Serializer.ReadObject(lObject, lDocument.RootElement, null);
                return lObject;
            }
        }

        /// <summary>The class a saved file names by its full name, in any loaded assembly.</summary>
        internal static Type FindType(string lScript)
        {
            foreach (System.Reflection.Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type lType = lAssembly.GetType(lScript);
                if (lType != null)
                {
                    return lType;
                }
            }
            Debug.LogError("The class " + lScript + " named by an asset was not found");
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object m_Asset;

        internal ResourceRequest(Object asset, int startFrame)
        {
            m_Asset = asset;
            m_IsDone = () => Time.frameCount > startFrame;
        }

        public Object asset
        {
            get { return m_Asset; }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get { return new StreamReader(new MemoryStream(m_Bytes), System.Text.Encoding.UTF8, true).ReadToEnd(); }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject lObject = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(lObject);
            return lObject;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            object lObject = Activator.CreateInstance(typeof(T), true);
            Serializer.ReadJson(lObject, json);
            return (T)lObject;
        }
    }
}
