/*
 * Keeps a named key-value document in memory and in local storage, and synchronises it with a
 * server through an AuthenticatedSelnoRelter. Callers read and write values with TryGet and Set.
 * Writes made before the local state exists wait in a pool and are merged when it is first loaded.
 * Synchronise runs one SynchroniseOperation at a time: it loads or creates the local state, asks
 * the server for its timestamp, then downloads, uploads or raises a conflict by comparing that
 * timestamp with the local save and sync times, and finally persists the state. Results reach
 * callers through the events and a per-call callback, and a Synchronise made during a running one
 * is queued and rerun afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

using EvneDor.CloudDocument.Core;

namespace EvneDor.CloudDocument.CloudDocumentManager {
	public class CloudDocumentManager {
		
		const bool USE_PARTIAL_SET = false;
		
		/// <summary>
		/// Persisted form of the document. lastSaveTime later than lastSyncTime means there are
		/// local edits the server has not yet accepted, and that comparison drives the choice
		/// between download, upload and conflict.
		/// </summary>
		public class LocalDocumentState {
			public List<string> changedKeys; // List of keys that have been changed locally - need to be synced
			public string name;
			public Dictionary<string, object> content;
			public long lastSyncTime;
			public long lastSaveTime;
			public int dataStructureVersion;
		};
		
		/// <summary>
		/// Wraps PlayerPrefs behind virtual methods so a subclass can redirect where the serialised
		/// local state is written and read.
		/// </summary>
		public class StorageAdaptor {
			
			public StorageAdaptor() {}
			
			protected virtual void SetString(string name, string value) {
				PlayerPrefs.SetString(name, value);
			}
			
			protected virtual string GetString(string name) {
				return PlayerPrefs.GetString(name, "");
			}
			
			protected virtual void Save() {
				PlayerPrefs.Save();
			}
			
			public void SaveLocalDocumentState(LocalDocumentState document) {
				SetString(GetLocalDocumentStorageKey(document.name), SelnoRelFullSerialiserBridge.Serialise(document));
				Save();
			}
			
			/// <summary>
			/// Returns null when nothing is stored, because an empty string is treated as
			/// "missing". Callers then build a fresh state.
			/// </summary>
			public LocalDocumentState LoadLocalDocumentState(string name) {
				string json = GetString(GetLocalDocumentStorageKey(name));
				
				if(json == "") {
					return null;
				}
				
				return (SelnoRelFullSerialiserBridge.Deserialise(typeof(LocalDocumentState), json) as LocalDocumentState);
			}
			
			/// <summary>
			/// Each document name gets its own prefixed key, so several managers with different
			/// names can share one preference store.
			/// </summary>
			protected string GetLocalDocumentStorageKey(string name) {
				return "CloudDocument_"+name;
			}
		};
		
		private string m_Name;
		private int m_DataStructureVersion;
		
		/// <summary>
		/// Stays null until the first Synchronise reaches Step1. Until then reads fail and writes
		/// go to m_PreSyncPool.
		/// </summary>
		private LocalDocumentState m_LocalDocument;
		private Dictionary<string, object> m_PreSyncPool;
		private StorageAdaptor m_Storage;
		private AuthenticatedSelnoRelter m_SelnoRelter;
		
		/// <summary>
		/// Non-null while a sync is running. Synchronise uses it as the lock that decides whether
		/// to start a new operation or queue a restart.
		/// </summary>
		private SynchroniseOperation m_CurrentOperation = null;
		
		/// <summary>
		/// Pending-restart state, built up by Synchronise calls made while an operation is running
		/// and consumed by _CurrentSyncOperationComplete.
		/// </summary>
		private bool m_ImmediatelyRestartSyncWhenComplete = false;
		private bool m_ImmediateRestartShouldPauseAfterDownload = false;
		private System.Action<bool> m_ImmediateRestartCallbacks = null;
		
		public CloudDocumentManager(string name, int dataStructureVersion, AuthenticatedSelnoRelter selnoRelter, StorageAdaptor engine=null) {
			m_Name = name;
			m_DataStructureVersion = dataStructureVersion;
			m_LocalDocument = null;
			m_SelnoRelter = selnoRelter;
			m_Storage = engine;
			if(m_Storage == null) {
				m_Storage = new StorageAdaptor();
			}
		}
		
		/// <summary>
		/// Returns a copy of the current keys, so callers may Set while iterating it. Before the
		/// local state exists it returns an empty array.
		/// </summary>
		public string[] ListAllCloudKeys() {
			if(m_LocalDocument == null) return new string[0];
			string[] results = new string[m_LocalDocument.content.Keys.Count];
			m_LocalDocument.content.Keys.CopyTo(results, 0);
			return results;
		}
		
		/// <summary>
		/// Fails with a logged error before the first sync, because pooled writes are not readable
		/// here. The type test is exact: a stored boxed int read as long returns false with default
		/// output.
		/// </summary>
		public bool TryGet<T>(string key, out T output) {
			
			if(m_LocalDocument == null) {
				Debug.LogError("[CloudDocumentManager] Local document not ready (TryGet<T>). Please Sync first!");
				output = default(T);
				return false;
			}
			
			if(m_LocalDocument.content.ContainsKey(key)) {
				object  o =  m_LocalDocument.content[key];
				if(o is T) {
					output = (T)o;
					return true;
				}
			}
			
			output = default(T);
			return false;
		}
		
		/// <summary>
		/// Before the local state exists, values go to a pool where a later Set of the same key
		/// overwrites an earlier one. Afterwards each Set records the key once in changedKeys and
		/// stamps lastSaveTime, which makes the next sync treat the document as locally modified.
		/// </summary>
		public void Set<T>(string key, T value) {
			
			if(m_LocalDocument == null) {
				if(m_PreSyncPool == null) m_PreSyncPool = new Dictionary<string, object>();
				m_PreSyncPool[key] = value;
				return;
			}
			
			m_LocalDocument.content[key] = value;
			if(!m_LocalDocument.changedKeys.Contains(key)) {
				m_LocalDocument.changedKeys.Add(key);
			}
			m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(EvneDor.FuzzNetTime.UtcNow, false);
		}
		
		/// <summary>
		/// The manager's own completion handler is combined before the caller's, so it runs first
		/// and clears m_CurrentOperation. While a sync runs, later calls only set restart flags:
		/// pausing is OR-ed in, and each callback is appended so every caller hears about the
		/// rerun.
		/// </summary>
		public void Synchronise(bool shouldPauseAfterDownload=false, System.Action<bool> completeCallback=null) {
			if(m_CurrentOperation == null) {
				m_CurrentOperation = new SynchroniseOperation(this, shouldPauseAfterDownload, _CurrentSyncOperationComplete + completeCallback);
				m_CurrentOperation.Begin();
			} else {
				m_ImmediatelyRestartSyncWhenComplete = true;
				if(shouldPauseAfterDownload) m_ImmediateRestartShouldPauseAfterDownload = shouldPauseAfterDownload;
				if(completeCallback != null) m_ImmediateRestartCallbacks += completeCallback;
			}
		}
		
		/// <summary>
		/// The operation is cleared before restarting so Synchronise takes the start branch. The
		/// flags are reset only after the new operation has been started with them.
		/// </summary>
		private void _CurrentSyncOperationComplete(bool success) {
			ClearCurrentSyncOperation();
			
			if(m_ImmediatelyRestartSyncWhenComplete) {
				Synchronise(m_ImmediateRestartShouldPauseAfterDownload, m_ImmediateRestartCallbacks);
				m_ImmediatelyRestartSyncWhenComplete = false;
				m_ImmediateRestartShouldPauseAfterDownload = false;
				m_ImmediateRestartCallbacks = null;
			}
		}
		
		private void ClearCurrentSyncOperation() {
			m_CurrentOperation = null;
		}
		
		#region User Event Handling
		
		public delegate void SynchronisationCompleteDelegate(bool hasChanges);
		public event SynchronisationCompleteDelegate OnSynchronisationComplete;
		
		public delegate void SynchronisationErrorDelegate(FuzzNetError error);
		public event SynchronisationErrorDelegate OnSynchronisationError;
		
		public delegate void SynchronisationConflictDelegate(EvneDor.CloudDocument.Core.CloudDocument local, EvneDor.CloudDocument.Core.CloudDocument remote, System.Action<EvneDor.CloudDocument.Core.CloudDocument> acceptState);
		public event SynchronisationConflictDelegate OnConflictOccurred;
		
		public delegate void SynchronisationDataRequiresUpgradeDelegate(int savedVersion, Dictionary<string, object> content, System.Action<Dictionary<string, object>> storeUpgradedDocument);
		public event SynchronisationDataRequiresUpgradeDelegate OnDataRequiresUpgrade;
		
		public delegate void SynchronisationPausedDelegate(System.Action resumeSynchronisation);
		public event SynchronisationPausedDelegate OnSynchronisationPaused;
		
		/// <summary>
		/// Resolution is one-shot: the hasRan guard drops any later calls to the acceptState
		/// callback. The local document handed to listeners shares the live content dictionary
		/// rather than a snapshot.
		/// </summary>
		private void FireConflictEvent(EvneDor.CloudDocument.Core.CloudDocument incomingDocument, System.Action<EvneDor.CloudDocument.Core.CloudDocument> callback) {
			
			if(OnConflictOccurred != null) {
				EvneDor.CloudDocument.Core.CloudDocument localDocument = ConstructLocalCloudDocument();
				
				bool hasRan = false;
				OnConflictOccurred(localDocument, incomingDocument, (EvneDor.CloudDocument.Core.CloudDocument chosenDocument) => {
					if(hasRan) return;
					hasRan = true;
					
					callback(chosenDocument);
				});
			} else {
				Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnConflictOccurred event on CloudDocumentManager:"+GetHashCode());
			}
		}
		
		private void FireSynchronisationError(FuzzNetError selnoRelError) {
			
			if(OnSynchronisationError != null) {
				OnSynchronisationError(selnoRelError);
			} else {
				Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnSynchronisationError event.");
			}
		}
		
		#endregion
		
		private EvneDor.CloudDocument.Core.CloudDocument ConstructLocalCloudDocument() {
			return ConstructLocalCloudDocument(m_LocalDocument.lastSyncTime);
		}
		
		/// <summary>
		/// The timestamp is supplied separately so Step2 can label unchanged local content with the
		/// server's timestamp instead of lastSyncTime.
		/// </summary>
		private EvneDor.CloudDocument.Core.CloudDocument ConstructLocalCloudDocument(long timestamp) {
			return new EvneDor.CloudDocument.Core.CloudDocument() {
				Name = m_Name,
				Timestamp = timestamp,
				Content = m_LocalDocument.content
			};
		}
		
		/// <summary>
		/// One synchronisation pass, written as numbered steps that continue inside request
		/// callbacks. Each path ends by calling m_OperationCompleteCallback, or by handing control
		/// to a restarted operation when the session changes.
		/// </summary>
		private class SynchroniseOperation {
			
			public enum DebugStatus {
				Begin,
					Step1,
					Step2,
						Step2_WaitingForTimestamp,
						Step2_ActingOnTimestamp,
					Step3,
						Step3_WaitingForDocument,
						Step3_ActingOnDocument,
						Step3_WaitingForUnPause,
					Step4,
					Step5,
					Step6,
						Step6_WaitingForSet,
						Step6_ActingOnSet,
					Step7,
					WaitingForConflictResolution,
					WaitingForDataUpgrade,
					AbandonedDueToSessionChange,
				Complete,
				Error
			};
			
			private CloudDocumentManager CDM;
			private System.Action<bool> m_OperationCompleteCallback;
			
			/// <summary>
			/// Write-only marker of the current step, kept in s_DebugStatus for inspection in a
			/// debugger.
			/// </summary>
			private DebugStatus CurrentDebugStatus {
				set {s_DebugStatus = value;}
			}
			private DebugStatus s_DebugStatus;
			
			/// <summary>
			/// Reported to OnSynchronisationComplete. It is set true when server content is
			/// downloaded or chosen, and false when a conflict keeps the local copy.
			/// </summary>
			private bool m_WillResultInChanges = false;
			private bool serverIsOlderConflict = false;
			
			private bool shouldPauseAfterDownload = false;
			/// <summary>
			/// Session id captured in Step2. Steps 3, 5 and 6 compare it to the current session and
			/// restart the whole sync if it differs.
			/// </summary>
			private string associatedSessionId = null;
			/// <summary>
			/// lastSaveTime at the moment of upload. Step7 compares it to detect Set calls made
			/// while the upload was in flight.
			/// </summary>
			private long uploadedSaveTime = 0;
			
			public SynchroniseOperation(CloudDocumentManager parent, bool shouldPauseAfterDownload, System.Action<bool> operationCompleteCallback) {
				CDM = parent;
				m_OperationCompleteCallback = operationCompleteCallback;
				this.shouldPauseAfterDownload = shouldPauseAfterDownload;
			}
			
			public void Begin() {
				CurrentDebugStatus = DebugStatus.Begin;
				Synchronise_Step1();
			}
			
			//
			// Steps
			//
			
			private void Synchronise_Step1() {
				// On the first run, the stored state is loaded or a new one is created with
				// lastSyncTime -1, so any server timestamp of 0 or more counts as newer.
				CurrentDebugStatus = DebugStatus.Step1;
				
				// Local document
				if(CDM.m_LocalDocument == null) {
					
					// Try to load local document
					CDM.m_LocalDocument = CDM.m_Storage.LoadLocalDocumentState(CDM.m_Name);
					
					// If no local document exists, construct one
					if(CDM.m_LocalDocument == null) {
						CDM.m_LocalDocument = new LocalDocumentState {
							name = CDM.m_Name,
							lastSaveTime = FuzzNetTime.DateTimeToEpoch(EvneDor.FuzzNetTime.UtcNow, false),
							lastSyncTime = -1,
							content = new Dictionary<string, object>(),
							changedKeys = new List<string>(),
							dataStructureVersion = CDM.m_DataStructureVersion
						};
					}
					
					// Merge in anything from PreSyncPool
					if(CDM.m_PreSyncPool != null) {
						// Each pooled value goes through Set, now that the local state exists.
						// This marks every key changed and moves lastSaveTime forward, so the pool
						// is uploaded on this sync unless a download replaces it.
						foreach(string key in CDM.m_PreSyncPool.Keys) {
							CDM.Set(key, CDM.m_PreSyncPool[key]);
						}
						CDM.m_PreSyncPool = null;
					}
					
					// Check if local needs update
					if(CDM.m_LocalDocument.dataStructureVersion != CDM.m_DataStructureVersion) {
						
						// Pooled values are merged before this check, so the upgrade handler sees
						// them inside the old-version content. The sync waits until the handler
						// calls back, and only the first call continues to Step2.
						if(CDM.OnDataRequiresUpgrade != null) {
							bool hasRan = false;
							CurrentDebugStatus = DebugStatus.WaitingForDataUpgrade;
							CDM.OnDataRequiresUpgrade(CDM.m_LocalDocument.dataStructureVersion, CDM.m_LocalDocument.content, (Dictionary<string, object> newContent) => {
								if(hasRan) return;
								hasRan = true;
								
								CDM.m_LocalDocument.content = newContent;
								CDM.m_LocalDocument.dataStructureVersion = CDM.m_DataStructureVersion;
								CDM.m_LocalDocument.lastSaveTime = FuzzNetTime.DateTimeToEpoch(EvneDor.FuzzNetTime.UtcNow, false);
								
								Synchronise_Step2();
							});
						} else {
							Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnDataRequiresUpgrade event.");
							// Without an upgrade listener the operation ends as failed, and the
							// state stays at the old version.
							m_OperationCompleteCallback(false);
						}
						return;
					}
				} else {
					// Already in memory, so is now in a clean state. Make sure it's in storage.
					CDM.m_Storage.SaveLocalDocumentState(CDM.m_LocalDocument);
				}
				
				
				// Step2 is reached here only when no upgrade was needed. On the upgrade path, the
				// handler's callback reaches it instead.
				Synchronise_Step2();
			}
			
			private void Synchronise_Step2() {
				CurrentDebugStatus = DebugStatus.Step2;
				
				GetTimestamp
					timestampRequest = new GetTimestamp() {
						Name = CDM.m_Name,
						DataStructureVersion = CDM.m_DataStructureVersion
					};
				
				// Recording the session here gives later steps a baseline for detecting a login
				// change mid-sync. No session is stored as null, which matches another null.
				if(CDM.m_SelnoRelter.Session != null) {
					associatedSessionId = CDM.m_SelnoRelter.Session.SessionId;
				} else {
					associatedSessionId = null;
				}
				
				CurrentDebugStatus = DebugStatus.Step2_WaitingForTimestamp;
				
				CDM.m_SelnoRelter.Send(timestampRequest, new BasicSelnoRelter.Options {
					networkErrorAsSelnoRelError = true
				});
				
				timestampRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest request) => {
					
					CurrentDebugStatus = DebugStatus.Step2_ActingOnTimestamp;
					
					bool hasInternalDocument = true;
					TimestampResponse response = null;
					
					if(request.fuzznetError != null) {
						// A missing server document is not an error. The sync continues so local
						// content can be uploaded.
						if((request.fuzznetError as NoSuchDocumentError) != null) {
							hasInternalDocument = false;
						} else {
							FireSynchronisationError(request.fuzznetError);
							return;
						}
					} else {
						response = request.fuzznetResponse as TimestampResponse;
						
						// Example with lastSyncTime 100: a server timestamp of 90 forces a
						// conflict through Step3, 120 downloads through Step3, and 100 goes to
						// Step4 with the local content labelled 100.
						if(response.Timestamp < CDM.m_LocalDocument.lastSyncTime) {
							// Timestamp is older than we think - 2 phones messing with eachother, get latest document.
							Debug.LogError("[CloudDocumentManager] Server Sync Timestamp is older. Forcing a conflict.");
							serverIsOlderConflict = true;
							Synchronise_Step3();
							return;
						}
						
					}
					
					// When no document exists, response is null, and the && stops before
					// response.Timestamp is read. The local content then goes to Step4 stamped
					// with lastSyncTime.
					if(hasInternalDocument && response.Timestamp > CDM.m_LocalDocument.lastSyncTime) {
						Synchronise_Step3();
					} else {
						if(response != null) {
							Synchronise_Step4(CDM.ConstructLocalCloudDocument(response.Timestamp));
						} else {
							Synchronise_Step4(CDM.ConstructLocalCloudDocument());
						}
					}
				};
			}
			
			private void Synchronise_Step3() {
				CurrentDebugStatus = DebugStatus.Step3;
				
				// On a session change, the current operation is dropped and a new one starts at
				// once. The manager's own handler is subtracted from the callback, because
				// Synchronise adds it again, so only the callers' callbacks move across.
				if(SessionHasChanged()) {
					CDM.ClearCurrentSyncOperation();
					CDM.Synchronise(shouldPauseAfterDownload, m_OperationCompleteCallback - CDM._CurrentSyncOperationComplete);
					return;
				}
				
				GetDocument
					documentRequest = new GetDocument() {
						Name = CDM.m_Name,
						DataStructureVersion = CDM.m_DataStructureVersion
					};
				
				CDM.m_SelnoRelter.Send(documentRequest, new BasicSelnoRelter.Options {
					networkErrorAsSelnoRelError = true
				});
				
				CurrentDebugStatus = DebugStatus.Step3_WaitingForDocument;
				
				documentRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest request) => {
					
					CurrentDebugStatus = DebugStatus.Step3_ActingOnDocument;
					
					if(request.fuzznetError != null) {
						FireSynchronisationError(request.fuzznetError);
					} else {
						
						m_WillResultInChanges = true;
						
						// Pausing happens only if both the caller asked for it and a listener
						// exists. Otherwise the downloaded document goes straight to Step4. Only
						// the first resume call counts.
						if(shouldPauseAfterDownload && CDM.OnSynchronisationPaused != null) {
							bool alreadyCalled = false;
							CurrentDebugStatus = DebugStatus.Step3_WaitingForUnPause;
							CDM.OnSynchronisationPaused(() => {
								if(alreadyCalled) {
									Debug.LogWarning("[CloudDocumentManager] Calling Resume multiple times following OnSynchronisationPaused event. Ignoring all but first call.");
									return;
								}
								alreadyCalled = true;
								
								Synchronise_Step4((request.fuzznetResponse as GetDocumentResponse).Document);
							});
						} else {
							Synchronise_Step4((request.fuzznetResponse as GetDocumentResponse).Document);
						}
					}
					
				};
			}
			
			private void Synchronise_Step4(EvneDor.CloudDocument.Core.CloudDocument incomingDocument) {
				CurrentDebugStatus = DebugStatus.Step4;
				
				// Local edits newer than the last sync, or a forced conflict, need the merge path.
				// Otherwise the incoming document is simply adopted in Step7.
				if(CDM.m_LocalDocument.lastSaveTime > CDM.m_LocalDocument.lastSyncTime || serverIsOlderConflict) {
					Synchronise_Step5(incomingDocument);
				} else {
					Synchronise_Step7(incomingDocument);
				}
			}
			
			private void Synchronise_Step5(EvneDor.CloudDocument.Core.CloudDocument incomingDocument) {
				CurrentDebugStatus = DebugStatus.Step5;
				
				if(SessionHasChanged()) {
					CDM.ClearCurrentSyncOperation();
					CDM.Synchronise(shouldPauseAfterDownload, m_OperationCompleteCallback - CDM._CurrentSyncOperationComplete);
					return;
				}
				
				// Example with lastSyncTime 100: an incoming timestamp of 120 with local edits is
				// a conflict. An incoming timestamp of 100 (the local content relabelled in Step2)
				// is uploaded with 100 as the safety timestamp.
				if(incomingDocument.Timestamp > CDM.m_LocalDocument.lastSyncTime  || serverIsOlderConflict) {
					Synchronise_StepResolveConflict(incomingDocument);
				} else {
					Synchronise_Step6(incomingDocument.Timestamp);
				}
			}
			
			private void Synchronise_StepResolveConflict(EvneDor.CloudDocument.Core.CloudDocument incomingDocument) {
				
				CurrentDebugStatus = DebugStatus.WaitingForConflictResolution;
				
				// The listener check is read before firing. Without a listener the operation
				// reports failure at once, since no continuation will ever run.
				bool hasListener = CDM.OnConflictOccurred != null;
				CDM.FireConflictEvent(incomingDocument, (EvneDor.CloudDocument.Core.CloudDocument chosenDocument) => {
					// Only the reference comparison with the incoming document decides the
					// outcome. Any other document, including the local one, leads to uploading the
					// local content unchanged; the chosen document's content is not applied.
					if(chosenDocument == incomingDocument) {
						// Use submitted doc
						m_WillResultInChanges = true;
						Synchronise_Step7(incomingDocument);
					} else {
						// Use our local doc
						m_WillResultInChanges = false;
						Synchronise_Step6(incomingDocument.Timestamp);
					}
				});
				if(!hasListener) {
					m_OperationCompleteCallback(false);
				}
				
			}
			
			private void Synchronise_Step6(long safetyTimestamp) {
				CurrentDebugStatus = DebugStatus.Step6;
				
				if(SessionHasChanged()) {
					CDM.ClearCurrentSyncOperation();
					CDM.Synchronise(shouldPauseAfterDownload, m_OperationCompleteCallback - CDM._CurrentSyncOperationComplete);
					return;
				}
				
				EvneDor.CloudDocument.Core.CloudDocument localDocument = CDM.ConstructLocalCloudDocument();
				
				// The serialised string is not used below. The request carries the CloudDocument
				// object itself.
				string encoded = SelnoRelFullSerialiserBridge.Serialise(typeof(EvneDor.CloudDocument.Core.CloudDocument), localDocument);
				
				Debug.Log("[CloudDocumentManager] Triggering SetDocument because SaveTime ("+CDM.m_LocalDocument.lastSaveTime+") is newer than SyncTime ("+CDM.m_LocalDocument.lastSyncTime+")");
				Debug.Log("[CloudDocumentManager] SetDocument has changes to the following keys: "+string.Join(", ", CDM.m_LocalDocument.changedKeys.ToArray()));
				
				
				// Captured before the upload so Step7 can tell whether Set ran while the request
				// was in flight.
				uploadedSaveTime = CDM.m_LocalDocument.lastSaveTime;
				FuzzNetRequest setRequest = new SetDocument() {
					Name = CDM.m_Name,
					Timestamp = safetyTimestamp,
					DataStructureVersion = CDM.m_DataStructureVersion,
					Content = localDocument
				};
				
				CDM.m_SelnoRelter.Send(setRequest, new BasicSelnoRelter.Options {
					networkErrorAsSelnoRelError = true
				});
				
				CurrentDebugStatus = DebugStatus.Step6_WaitingForSet;
				
				setRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest request) => {
					
					CurrentDebugStatus = DebugStatus.Step6_ActingOnSet;
					
					if(request.fuzznetError != null) {
						// A DocumentConflictError carries the server's document, which goes
						// through the same conflict resolution as a downloaded one.
						if((request.fuzznetError as DocumentConflictError) != null) {
							DocumentConflictError conflictError = (request.fuzznetError as DocumentConflictError);
							Synchronise_StepResolveConflict(conflictError.Document);
						} else {
							FireSynchronisationError(request.fuzznetError);
						}
					} else {
						
						TimestampResponse response = request.fuzznetResponse as TimestampResponse;
						
						Synchronise_Step7(null, response.Timestamp);
					}
				};
			}
			
			private void Synchronise_Step7(EvneDor.CloudDocument.Core.CloudDocument incomingDocument, long timestamp=-1) {
				CurrentDebugStatus = DebugStatus.Step7;
				
				// Clearing changedKeys here holds on both the upload path and the download path.
				CDM.m_LocalDocument.changedKeys.Clear(); // no more keys
				
				if(incomingDocument == null) {
					CDM.m_LocalDocument.lastSyncTime = timestamp;
				} else {
					// Update state
					CDM.m_LocalDocument.lastSyncTime = incomingDocument.Timestamp;
					CDM.m_LocalDocument.content = incomingDocument.Content;
				}
				
				// Example: an upload starts with lastSaveTime 500, and a Set during flight moves
				// it to 550. If the server returns 600, lastSaveTime becomes 601, so the next sync
				// still sees unsynced edits.
				if(incomingDocument == null && CDM.m_LocalDocument.lastSaveTime != uploadedSaveTime) {
					// Set while the upload was in flight: still to be synced
					CDM.m_LocalDocument.lastSaveTime = CDM.m_LocalDocument.lastSyncTime + 1;
				} else if(CDM.m_LocalDocument.lastSaveTime > CDM.m_LocalDocument.lastSyncTime) {
					// Otherwise a save time later than the new sync time (for instance, local
					// edits replaced by a download) is clamped, so the document reads as clean.
					CDM.m_LocalDocument.lastSaveTime = CDM.m_LocalDocument.lastSyncTime;
				}
				
				// save to storage
				CDM.m_Storage.SaveLocalDocumentState(CDM.m_LocalDocument);
				
				// FIN
				FireSynchronisationComplete();
			}
			
			//
			// Helpers
			//
			
			private bool SessionHasChanged() {
				string currentSessionId = null;
				if(CDM.m_SelnoRelter.Session != null) {
					currentSessionId = CDM.m_SelnoRelter.Session.SessionId;
				}
				
				if(associatedSessionId != currentSessionId) {
					CurrentDebugStatus = DebugStatus.AbandonedDueToSessionChange;
					
					Debug.LogWarning("[CloudDocumentManager] Session has changed during a synchronisation operation. Restarting operation.");
					return true;
				}
				return false;
			}
			
			/// <summary>
			/// The success callback runs even without a listener. It is what releases
			/// m_CurrentOperation and triggers any queued restart.
			/// </summary>
			private void FireSynchronisationComplete() {
				CurrentDebugStatus = DebugStatus.Complete;
				
				if(CDM.OnSynchronisationComplete != null) {
					CDM.OnSynchronisationComplete(m_WillResultInChanges);
				} else {
					Debug.LogError("[CloudDocumentManager] Unacceptable: No listener for OnSynchronisationComplete event. Document Manager HashCode:"+CDM.GetHashCode());
				}
				
				m_OperationCompleteCallback(true);
			}
			
			/// <summary>
			/// Reports the error to the manager's listeners, then ends the operation as failed. The
			/// failure still releases the lock and runs any queued restart.
			/// </summary>
			private void FireSynchronisationError(FuzzNetError error) {
				
				CurrentDebugStatus = DebugStatus.Error;
				
				CDM.FireSynchronisationError(error);
				m_OperationCompleteCallback(false);
			}
			
		}
		
	}

}
