#if UNITY_EDITOR
#define DEBUG
#endif

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvneDor
{
	public class SelnoRelWWWSpool : MonoBehaviour 
	{
        // Constants
		private const string PROTOCOL_PREFIX = "http://";
        private const string PROTOCOL_PREFIX_SECURE = "https://";

		private const int RETRIES_PER_NODE = 2;

		// State
        private static int lastSelectedServerIndex;
        private static int[] endpointConnectionAttempts;

		// Support class to track individual WWW requests
		public class WWWTask {
			public string[] endPoints;
			public string path;
			public byte[] postData;
			public Dictionary<string, string> headers;
			public Action<WWW> onWebRequestFinished;
			public WWW www;

			public int index = indexCounter++;
			public static int indexCounter = 0;
        }

		private static SelnoRelWWWSpool m_Instance;
		

		private static Queue<WWWTask> wwwQueue = new Queue<WWWTask>();
        private static WWWTask currentTask = null;
        public static int Count { get { return wwwQueue.Count + (currentTask == null ? 0 : 1); } }
        
        private void Awake()
		{
			if (m_Instance != null)
			{
				Debug.LogError("ASSERT: Reassigning SelnoRelWWWSpool. Is this intentional? Probably not.");
                Destroy(m_Instance.gameObject);
			}

			m_Instance = this;

			DontDestroyOnLoad(gameObject);
		}

		private void Update()
		{
			_SpoolUpdate();
		}

		private static void _SpoolUpdate()
		{
			if (currentTask == null)
			{
				// Grab the top entry from the queue
				if (wwwQueue.Count > 0)
				{
					currentTask = wwwQueue.Dequeue();
                    DebugLog("Unqueuing a request: " + currentTask.index);

                    endpointConnectionAttempts = new int[currentTask.endPoints.Length];
					
                    if (!PerformWWWInitiation())
					{
                        DebugLog("Nulling a request: " + currentTask.index);
                        currentTask = null;
					}
				}
				return;
			}
            
			if (currentTask.www.isDone || !string.IsNullOrEmpty(currentTask.www.error))
			{
                DebugLog("Finished a request: " + currentTask.index);

                // Handle the task result
                if (string.IsNullOrEmpty(currentTask.www.error))
				{
                    try
                    {
                        DebugLog("Calling onWebRequestFinished for request: " + currentTask.index);
                        currentTask.onWebRequestFinished(currentTask.www);
                    }
                    catch (Exception lException)
                    {
                        Debug.LogException(lException);
                    }
                    
					currentTask = null;
				}
				else
				{
					if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
					{
						Debug.LogWarning("SelnoRelWWWSpool: HTTP Error. Failing over to another node. (" + currentTask.www.error + ")");
					}
					
					// Try the failover
                    if (!PerformWWWInitiation())
					{
						if (Application.platform == RuntimePlatform.WindowsEditor ||
							Application.platform == RuntimePlatform.OSXEditor)
						{
							Debug.LogWarning("SelnoRelWWWSpool: HTTP Error.  No more nodes to failover on. Passing error back to application. (" + currentTask.www.error + ")");
						}
                        
                        try
                        {
                            currentTask.onWebRequestFinished(currentTask.www);
                        }
                        catch (Exception lException)
                        {
                            Debug.LogException(lException);
                        }

                        DebugLog("After retry, nulling a request: " + currentTask.index);
                        currentTask = null;
                    }
				}
			}
		}

		/* ---
		   GET request with no headers */
		public static void SendRequest(string[] endPoints,
									   string path,
									   Action<WWW> onWebRequestFinished)
		{
			wwwQueue.Enqueue(new WWWTask() { 
				endPoints = endPoints,
				path = path,
				onWebRequestFinished = onWebRequestFinished
			});
		}
		
		/* ---
		   POST request with no headers */
		public static void SendRequest(string[] endPoints,
		                               string path,
		                               byte[] postData,
		                               Action<WWW> onWebRequestFinished)
		{
			wwwQueue.Enqueue(new WWWTask() { 
				endPoints = endPoints,
				path = path,
				onWebRequestFinished = onWebRequestFinished,
				postData = postData
			});
		}

		/* ---
		   POST request with custom headers */
		public static void SendRequest(string[] endPoints,
		                               string path,
		                               byte[] postData,
		                               Dictionary<string, string> headers,
		                               Action<WWW> onWebRequestFinished)
		{
            WWWTask lTask = new WWWTask() {
                endPoints = endPoints,
                path = path,
                onWebRequestFinished = onWebRequestFinished,
                postData = postData,
                headers = headers
            };

            wwwQueue.Enqueue(lTask);
            
            DebugLog("Queuing a request: " + lTask.index);
		}
        
        private static bool PerformWWWInitiation()
        {
            // Check if there's any servers available (if we've exhausted all attempts, the WWW will be aborted)
            bool lWWWAbort = true;
            for(int i = 0; i < endpointConnectionAttempts.Length; i++)
            {
                if(endpointConnectionAttempts[i] < RETRIES_PER_NODE)
                {
                    lWWWAbort = false;
                }
            }

            if (lWWWAbort)
                return false;

            if (currentTask.www != null)
                currentTask.www.Dispose();

			// If we haven't tried all the nodes, choose one that we haven't tried recently
			do
			{
				lastSelectedServerIndex = UnityEngine.Random.Range(0, currentTask.endPoints.Length);
			} while (endpointConnectionAttempts[lastSelectedServerIndex] >= RETRIES_PER_NODE);

			if (currentTask.postData == null) {
				currentTask.www = new WWW(SanitiseEndpointUrl(currentTask.endPoints[lastSelectedServerIndex] + currentTask.path));
                DebugLog("Started GET for request: " + currentTask.index);
			} else {
				if (currentTask.headers == null) {
					currentTask.www = new WWW(SanitiseEndpointUrl(currentTask.endPoints[lastSelectedServerIndex] + currentTask.path), currentTask.postData);
                    DebugLog("Started POST (without headers) for request: " + currentTask.index);
                } else {
					currentTask.www = new WWW(SanitiseEndpointUrl(currentTask.endPoints[lastSelectedServerIndex] + currentTask.path), currentTask.postData, currentTask.headers);
					DebugLog("Started POST (with headers) for request: " + currentTask.index);
                }
			}
			
			endpointConnectionAttempts[lastSelectedServerIndex]++;
            return true;
        }

		private static string SanitiseEndpointUrl(String url)
		{
			if (url.ToLowerInvariant().StartsWith(PROTOCOL_PREFIX) ||
                url.ToLowerInvariant().StartsWith(PROTOCOL_PREFIX_SECURE))
            {
                return url;
            }
            
        	// otherwise
			return PROTOCOL_PREFIX + url;
		}
        
        public static void DebugLog(string msg)
        {
        }

        public static void ResetWWWSpoolQueue()
        {
            if (wwwQueue != null)
            {
                while (wwwQueue.Count > 0)
                    wwwQueue.Dequeue();
            }

            if (currentTask != null)
                currentTask.onWebRequestFinished = (WWW ignored) => { };
        }
	}
}
