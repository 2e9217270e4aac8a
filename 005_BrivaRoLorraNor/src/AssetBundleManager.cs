/*
 * Loads, tracks and unloads asset bundles. A server type's bundles sit in one folder per platform
 * beneath StreamingAssets/AssetBundles; its manifest bundle, named after the platform, lists them.
 * A bundle of the manifest that is not there is downloaded from the same folders beneath the
 * address of the build's AssetBundleURL setting and kept in the same folders beneath the saved
 * data's AssetBundles, from where it loads from then on. A load waits in its numbered queue, where
 * one bundle loads at a time (a negative queue starts at once); operations handed out are updated
 * every frame until done, then complete with their callback. LoadAssetBundle adds a reference,
 * UnloadAssetBundle drops one (and stops a download that no one waits for any more), and the bundle
 * is unloaded when none is left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BrivaRo.LorraNorShared;

namespace BrivaRo.LorraNor
{
    /// <summary>
    /// Each requested bundle name moves through the dictionaries below. It gets an entry in
    /// m_PendingReferences when first asked for and waits in m_Queued unless its queue is negative.
    /// While loading it is tracked in m_WebDownloads and/or m_Downloading. It then moves to
    /// m_LoadedAssetBundles with the pending count as its reference count, or to
    /// m_DownloadingErrors on failure.
    /// </summary>
    public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
    {
        /// <summary>
        /// The value's name is used as a folder name and as part of the download address.
        /// </summary>
        public enum ServerType
        {
            testingAndDev,
        }

        public enum LoadedState
        {
            NotLoaded,
            Undownloaded,
            eInCache,
            UsingBundle,
        }

        /// <summary>
        /// The name of the manifest asset, both inside the manifest bundle and in Resources.
        /// </summary>
        private const string kManifestAssetName = "AssetBundleManifest";
        private const string kDownloadUrlSetting = "AssetBundleURL";

        [SerializeField]
        private AssetBundleDatabase m_AssetDatabase;

        private string m_BundleFolder;
        private string m_CacheFolder;
        private string m_DownloadUrl;
        private string m_ManifestBundleName;
        private readonly Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        /// <summary>
        /// References taken while a bundle is queued or loading, held from the first request until
        /// the load finishes, fails or is cancelled.
        /// </summary>
        private readonly Dictionary<string, int> m_PendingReferences = new Dictionary<string, int>();
        /// <summary>
        /// Failures and cancellations by bundle name, kept until the next load or unload of that
        /// name clears them.
        /// </summary>
        private readonly Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        private readonly Dictionary<string, AssetBundleCreateRequest> m_Downloading = new Dictionary<string, AssetBundleCreateRequest>();
        private readonly Dictionary<string, WWW> m_WebDownloads = new Dictionary<string, WWW>();
        /// <summary>
        /// Queue number of each bundle whose load has started; a queue that appears here is busy,
        /// so its next waiting bundle does not start.
        /// </summary>
        private readonly Dictionary<string, int> m_DownloadingQueues = new Dictionary<string, int>();
        /// <summary>
        /// Waiting loads as (queue, bundle name) in request order; only queues of zero or more are
        /// added here.
        /// </summary>
        private readonly List<KeyValuePair<int, string>> m_Queued = new List<KeyValuePair<int, string>>();
        private readonly List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        public AssetBundleDatabase AssetDatabase
        {
            get { return m_AssetDatabase; }
        }

        public AssetBundleManifest AssetBundleManifestObject { get; set; }

        /// <summary>
        /// Also the manifest bundle's name; platforms other than Android and iOS use the enum name,
        /// such as WindowsEditor.
        /// </summary>
        private static string PlatformName
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "Android";
                    case RuntimePlatform.IPhonePlayer:
                        return "iOS";
                    default:
                        return Application.platform.ToString();
                }
            }
        }

        /// <summary>
        /// Points the manager at the server's bundles and loads their manifest: from the app's own
        /// Resources when lLocalManifest is set (no operation is then returned), else from the
        /// manifest bundle through the returned operation, which a coroutine can wait on.
        /// </summary>
        public AssetBundleLoadAssetOperation Initialize(ServerType lServerType, bool lLocalManifest)
        {
            // With testingAndDev on Android, bundles sit in
            // StreamingAssets/AssetBundles/testingAndDev/Android and downloads go to the same path
            // under persistentDataPath. Every path and address used by the loads comes from these
            // fields, so this must run first.
            m_BundleFolder = Path.Combine(Application.streamingAssetsPath, "AssetBundles", lServerType.ToString(), PlatformName);
            m_CacheFolder = Path.Combine(Application.persistentDataPath, "AssetBundles", lServerType.ToString(), PlatformName);
            // Bundle names are appended to this address, which ends in a slash.
            m_DownloadUrl = BuildConfig.GetData(kDownloadUrlSetting) + "/" + lServerType + "/" + PlatformName + "/";
            m_ManifestBundleName = PlatformName;
            // If Resources holds no manifest, AssetBundleManifestObject stays null and
            // IsInManifest accepts only the manifest bundle.
            if (lLocalManifest)
            {
                AssetBundleManifestObject = Resources.Load<AssetBundleManifest>(kManifestAssetName);
                return null;
            }
            // Queue -1 skips the queues, so the manifest bundle starts loading at once.
            LoadAssetBundleInternal(m_ManifestBundleName, -1);
            var lOperation = new AssetBundleLoadManifestOperation(m_ManifestBundleName, kManifestAssetName, typeof(AssetBundleManifest));
            m_InProgressOperations.Add(lOperation);
            return lOperation;
        }

        private bool IsInManifest(string lBundleName)
        {
            // The manifest bundle is accepted by name, so it can load before any manifest is
            // known; other names are looked up in the full bundle list on each call.
            return lBundleName == m_ManifestBundleName
                || (AssetBundleManifestObject != null && Array.IndexOf(AssetBundleManifestObject.GetAllAssetBundles(), lBundleName) >= 0);
        }

        private static bool IsAtHand(string lPath)
        {
            return Directory.Exists(lPath) || File.Exists(lPath);
        }

        /// <summary>
        /// The bundle in the app's StreamingAssets, else where its download is kept.
        /// </summary>
        private string BundlePath(string lBundleName)
        {
            string lPath = Path.Combine(m_BundleFolder, lBundleName);
            // A copy in StreamingAssets wins over a downloaded one; otherwise the cache path is
            // returned whether or not the file exists.
            return IsAtHand(lPath) ? lPath : Path.Combine(m_CacheFolder, lBundleName);
        }

        public LoadedState GetLoadedState(string lBundleName)
        {
            // Pending loads are not checked, so a queued or loading bundle in the manifest reports
            // eInCache or Undownloaded according to its file.
            if (m_LoadedAssetBundles.ContainsKey(lBundleName))
            {
                return LoadedState.UsingBundle;
            }
            if (!IsInManifest(lBundleName))
            {
                return LoadedState.NotLoaded;
            }
            return IsAtHand(BundlePath(lBundleName)) ? LoadedState.eInCache : LoadedState.Undownloaded;
        }

        public LoadedAssetBundle GetLoadedAssetBundle(string lBundleName, out string lError)
        {
            // A recorded error wins, and the result is null with the error set. Null with no error
            // means the bundle is not loaded and no failure is recorded.
            if (m_DownloadingErrors.TryGetValue(lBundleName, out lError))
            {
                return null;
            }
            LoadedAssetBundle lBundle;
            m_LoadedAssetBundles.TryGetValue(lBundleName, out lBundle);
            return lBundle;
        }

        public string GetDownloadError(string lBundleName)
        {
            string lError;
            m_DownloadingErrors.TryGetValue(lBundleName, out lError);
            return lError;
        }

        public float GetLoadingProgress(string lBundleName)
        {
            // After a download ends, progress falls back to that of the file load that follows it;
            // a queued, failed or unknown bundle gives 0.
            if (m_LoadedAssetBundles.ContainsKey(lBundleName))
            {
                return 1f;
            }
            WWW lDownload;
            if (m_WebDownloads.TryGetValue(lBundleName, out lDownload))
            {
                return lDownload.progress;
            }
            AssetBundleCreateRequest lRequest;
            return m_Downloading.TryGetValue(lBundleName, out lRequest) ? lRequest.progress : 0f;
        }

        public LoadAssetBundleOperation LoadAssetBundle(string lBundleName, int lQueue)
        {
            // Each call adds one reference, even for a bundle already loaded, and needs its own
            // UnloadAssetBundle.
            LoadAssetBundleInternal(lBundleName, lQueue);
            var lOperation = new LoadAssetBundleOperationFull(lBundleName, null);
            m_InProgressOperations.Add(lOperation);
            return lOperation;
        }

        /// <summary>
        /// Loads the bundle first if nothing holds it yet; the asset load itself adds no reference,
        /// so whoever holds the bundle unloads it.
        /// </summary>
        public AssetBundleLoadAssetOperation LoadAssetAsync(string lBundleName, string lAssetName, Type lType, int lQueue, Action<AssetBundleLoadedArgs> lOnComplete)
        {
            // When the bundle is neither loaded nor pending, this takes one reference just as
            // LoadAssetBundle does; otherwise the reference count is left alone.
            if (!m_LoadedAssetBundles.ContainsKey(lBundleName) && !m_PendingReferences.ContainsKey(lBundleName))
            {
                LoadAssetBundleInternal(lBundleName, lQueue);
            }
            var lOperation = new AssetBundleLoadAssetOperationFull(lBundleName, lAssetName, lType, lOnComplete);
            m_InProgressOperations.Add(lOperation);
            return lOperation;
        }

        /// <summary>
        /// Reads an asset from a bundle that is already loaded; null, with an error logged, when it
        /// is not.
        /// </summary>
        public UnityEngine.Object LoadAssetSync(string lBundleName, string lAssetName, Type lType)
        {
            LoadedAssetBundle lBundle;
            if (!m_LoadedAssetBundles.TryGetValue(lBundleName, out lBundle))
            {
                Debug.LogError("[AssetBundleManager] Bundle not loaded: " + lBundleName + " when loading asset: " + lAssetName);
                return null;
            }
            return lBundle.m_AssetBundle.LoadAsset(lAssetName, lType);
        }

        public void UnloadAssetBundle(string lBundleName)
        {
            // Dropping the error first lets a failed name be requested afresh.
            m_DownloadingErrors.Remove(lBundleName);
            LoadedAssetBundle lBundle;
            if (m_LoadedAssetBundles.TryGetValue(lBundleName, out lBundle))
            {
                // At zero references the bundle is unloaded and forgotten, so a later load reads
                // it again.
                if (--lBundle.m_ReferencedCount <= 0)
                {
                    lBundle.Unload(false);
                    m_LoadedAssetBundles.Remove(lBundleName);
                }
                return;
            }
            int lReferences;
            if (m_PendingReferences.TryGetValue(lBundleName, out lReferences))
            {
                // With two references taken while queued, the first unload leaves one and the
                // second cancels the load.
                if (lReferences > 1)
                {
                    m_PendingReferences[lBundleName] = lReferences - 1;
                    return;
                }
                // The last pending reference stops the web download, forgets the file load, frees
                // its queue for the next waiting bundle and removes any waiting entry.
                m_PendingReferences.Remove(lBundleName);
                WWW lDownload;
                if (m_WebDownloads.TryGetValue(lBundleName, out lDownload))
                {
                    lDownload.Dispose();
                    m_WebDownloads.Remove(lBundleName);
                }
                m_Downloading.Remove(lBundleName);
                m_DownloadingQueues.Remove(lBundleName);
                m_Queued.RemoveAll(q => q.Value == lBundleName);
            }
        }

        /// <summary>
        /// Drops the loads still waiting in the queue; operations waiting on them complete with a
        /// cancellation error.
        /// </summary>
        public void CancelAllInQueue(eAssetBundleType lQueue)
        {
            // FindAll makes a copy, so entries can be removed while looping. Only waiting loads
            // are dropped, along with all their references; a load in that queue that has already
            // started carries on.
            foreach (var lQueued in m_Queued.FindAll(q => q.Key == (int)lQueue))
            {
                m_Queued.Remove(lQueued);
                m_PendingReferences.Remove(lQueued.Value);
                m_DownloadingErrors[lQueued.Value] = "[AssetBundleManager] Load cancelled: " + lQueued.Value;
            }
        }

        private void LoadAssetBundleInternal(string lBundleName, int lQueue)
        {
            LoadedAssetBundle lBundle;
            if (m_LoadedAssetBundles.TryGetValue(lBundleName, out lBundle))
            {
                lBundle.m_ReferencedCount++;
                return;
            }
            int lReferences;
            if (m_PendingReferences.TryGetValue(lBundleName, out lReferences))
            {
                m_PendingReferences[lBundleName] = lReferences + 1;
                return;
            }
            // A fresh request clears an error left by an earlier failure. The pending entry is
            // made before StartLoad, which removes it again if the bundle is refused.
            m_DownloadingErrors.Remove(lBundleName);
            m_PendingReferences[lBundleName] = 1;
            if (lQueue < 0)
            {
                StartLoad(lBundleName, lQueue);
            }
            else
            {
                m_Queued.Add(new KeyValuePair<int, string>(lQueue, lBundleName));
            }
        }

        private void StartLoad(string lBundleName, int lQueue)
        {
            // A refused bundle never marks its queue busy, so the next waiting bundle of that
            // queue can start in the same frame.
            if (!IsInManifest(lBundleName))
            {
                m_PendingReferences.Remove(lBundleName);
                m_DownloadingErrors[lBundleName] = "[AssetBundleManager] Bundle is not in the manifest: " + lBundleName;
                return;
            }
            string lPath = BundlePath(lBundleName);
            // A bundle at hand loads from its file; any other is fetched from the web first.
            if (IsAtHand(lPath))
            {
                m_Downloading[lBundleName] = AssetBundle.LoadFromFileAsync(lPath);
            }
            else
            {
                m_WebDownloads[lBundleName] = new WWW(m_DownloadUrl + lBundleName);
            }
            // The queue stays busy through a download and the file load after it, until Update
            // finishes or fails the load.
            m_DownloadingQueues[lBundleName] = lQueue;
        }

        private void Update()
        {
            // Iterates over a copy since entries are removed. Each queue starts one bundle and
            // then becomes busy: with A and B waiting in queue 1, A starts this frame and B waits
            // until A's load finishes, fails or is unloaded.
            foreach (var lQueued in m_Queued.ToArray())
            {
                if (!m_DownloadingQueues.ContainsValue(lQueued.Key))
                {
                    m_Queued.Remove(lQueued);
                    StartLoad(lQueued.Value, lQueued.Key);
                }
            }

            // A finished download is kept, then loaded as the bundles at hand are.
            foreach (var lDownload in new List<KeyValuePair<string, WWW>>(m_WebDownloads))
            {
                if (!lDownload.Value.isDone)
                {
                    continue;
                }
                string lBundleName = lDownload.Key;
                m_WebDownloads.Remove(lBundleName);
                // A failed download frees its queue and drops all references taken for it; the
                // error stays for GetLoadedAssetBundle.
                if (!string.IsNullOrEmpty(lDownload.Value.error))
                {
                    m_DownloadingQueues.Remove(lBundleName);
                    m_PendingReferences.Remove(lBundleName);
                    m_DownloadingErrors[lBundleName] = "[AssetBundleManager] Failed to download bundle: " + lBundleName + " " + lDownload.Value.error;
                    continue;
                }
                // The bytes are saved under the cache folder, creating folders for names with
                // slashes, so BundlePath finds them on later runs. The queue stays busy during the
                // file load.
                string lPath = Path.Combine(m_CacheFolder, lBundleName);
                Directory.CreateDirectory(Path.GetDirectoryName(lPath));
                File.WriteAllBytes(lPath, lDownload.Value.bytes);
                m_Downloading[lBundleName] = AssetBundle.LoadFromFileAsync(lPath);
            }

            // Each finished file load frees its queue and hands over its pending references.
            foreach (var lDownload in new List<KeyValuePair<string, AssetBundleCreateRequest>>(m_Downloading))
            {
                if (!lDownload.Value.isDone)
                {
                    continue;
                }
                string lBundleName = lDownload.Key;
                m_Downloading.Remove(lBundleName);
                m_DownloadingQueues.Remove(lBundleName);
                int lReferences = m_PendingReferences[lBundleName];
                m_PendingReferences.Remove(lBundleName);
                AssetBundle lBundle = lDownload.Value.assetBundle;
                // A file that is not a readable bundle gives null; its references are dropped and
                // an error is kept.
                if (lBundle == null)
                {
                    m_DownloadingErrors[lBundleName] = "[AssetBundleManager] Failed to load bundle: " + lBundleName;
                    continue;
                }
                // Bundle info is only looked up when an asset database is assigned.
                AssetBundleInfo lInfo = m_AssetDatabase != null ? AssetBundleInterface.GetAssetBundleInfoFromName(lBundleName) : null;
                var lLoaded = new LoadedAssetBundle(lBundle, lInfo);
                // The count carries over every reference taken while the bundle was pending, so
                // each of them needs its own unload.
                lLoaded.m_ReferencedCount = lReferences;
                m_LoadedAssetBundles.Add(lBundleName, lLoaded);
            }

            // Each operation is updated, then completed once it reports done.
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                // Operations run after the bundle steps, so an operation can see a bundle that
                // loaded in this same frame.
                var lOperation = m_InProgressOperations[i];
                lOperation.Update();
                if (lOperation.IsDone())
                {
                    // The index only advances when nothing is removed. The operation leaves the
                    // list before its OnComplete runs, and operations added meanwhile join the end
                    // and are updated in this same loop.
                    m_InProgressOperations.RemoveAt(i);
                    lOperation.OnComplete();
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
