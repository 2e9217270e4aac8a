using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using EvneDor.Ribbit.LoadBalancing;
using EvneDor.Session.Simple;

namespace EvneDor
{
	public class ConnectivityMonitor
	{
		/// <summary>
		/// Typically used to connect to connection up/down events.
		/// These are pointless, unreliable, and will be deprecated soon.
		/// ye be warned, this will become private in the near future.
		/// If you want to check internet connection. use Application.InternetReachability instead,
		/// or write your code to respond to a failed connection.
		/// </summary>
		static ConnectivityMonitor.SelnoRelterLink m_Primary;
		[Obsolete("Typically used to connect to connection up/down events. These are pointless, unreliable, and will be deprecated soon. ye be warned, this will become private in the near future. If you want to check internet connection. use Application.InternetReachability instead, or write your code to respond to a failed connection.")]
		public static ConnectivityMonitor.SelnoRelterLink Primary{
			get{
				if(m_Primary==null)
					if(SelnoRelterManager.Instance==null)
						;
				return m_Primary;
			}
		}
		
		public int PollingIntervalInSeconds;
		protected SelnoRelterLink _linkedSelnoRelter;
		List<FuzzNetRequest> m_RequestsToBeSentAfterSessionResolution = null;

		//Delegate/handler for session invalid event that is fired when a selnorelter receives session invalid
		//from the remote server
		public delegate void AttemptSessionReauthenticationDelegate(AuthenticatedSelnoRelter selnoRelter, Action<bool> sessionReauthenticationComplete);

		//Delegate/handler for connection up/down events
		public delegate void ConnectivityStatusChangeDelegate(BasicSelnoRelter selnoRelter);

		public ConnectivityMonitor(BasicSelnoRelter lSelnoRelter, int lPollingIntervalInSeconds)
		{
			PollingIntervalInSeconds = lPollingIntervalInSeconds;
			
			_linkedSelnoRelter = new SelnoRelterLink();
			_linkedSelnoRelter.SelnoRelter = lSelnoRelter;
			_linkedSelnoRelter.Monitor = this;
			
			//Enable SelnoRelter pre- & post- -completion event interception
			_linkedSelnoRelter.SelnoRelter.OnResponseReceivedForRequests += _linkedSelnoRelter.OnResponseCallback;
			_linkedSelnoRelter.SelnoRelter.OnRequestsPreSend += _linkedSelnoRelter.OnRequestPreSendCallback;

			//Ribbit setup by default for now
			_linkedSelnoRelter.EnableRibbit();

			//Session invalidity events - note that sessions themselves are not requirede by this class,
			//only that requests may be submitted which might 'require' sessions from their target
			//SelnoRelter.
			if(lSelnoRelter is AuthenticatedSelnoRelter){
				_linkedSelnoRelter.OnSessionRequiresReauthentication+= (selnoRelter, sessionReauthenticationComplete)=>{RefreshSession(signInRequest=>sessionReauthenticationComplete.Invoke(signInRequest.fuzznetError==null));};
			}
			
			if(m_Primary==null)m_Primary = _linkedSelnoRelter;
		}
		
		public void Update()
		{
			//Periodically perform outbound network activity to ensure
			//final say over network state for this and linked SelnoRelters.
			if(Time.realtimeSinceStartup-_linkedSelnoRelter.LastPollTime>PollingIntervalInSeconds || _linkedSelnoRelter.LastPollTime==0){
				PollSelnoRelter(_linkedSelnoRelter);
			}
		}

		/// <summary>
		/// use for clean up.
		/// </summary>
		internal void Destroy()
		{
			if(_linkedSelnoRelter!=null){
				_linkedSelnoRelter.SelnoRelter.OnResponseReceivedForRequests -= _linkedSelnoRelter.OnResponseCallback;
				_linkedSelnoRelter.SelnoRelter.OnRequestsPreSend -= _linkedSelnoRelter.OnRequestPreSendCallback;
				if(_linkedSelnoRelter==m_Primary)
					m_Primary = null;
			}
		}
	
		void PollSelnoRelter(SelnoRelterLink link, Action<bool> HasInternetCallback = null)
		{
			link.LastPollTime = (int)Time.realtimeSinceStartup;
			if(link.LastPollTime==0.0f)
				link.LastPollTime = 0.1f;
			if(link.SupportsRibbit)
			{
				//SelnoRelter supports load balancing functionality.
				#region Ribbit MetaService:LoadBalancing:GetServerList
				//Send heartbeat request
				GetServerList getServerList = new GetServerList();
				link.SelnoRelter.Send(getServerList, new BasicSelnoRelter.Options(){networkErrorAsSelnoRelError=true});
				
				Action<FuzzNetRequest> responseHandler =
					(req)=>{
						
						if(req.fuzznetError!=null){
							//Request was served, but an error was detected while communicating with the service,
							//or while the service was processing the request.
							
							if(req.fuzznetError is SelnorelNetworkAccessError){
								//Server list request was unable to reach its endpoint, further requests will use default webservice urls as a fallback
								link.SelnoRelter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());
								
								//Fire connectivity event
								link.SetToOfflineMode();
							}
							else
							if(req.fuzznetError is SessionAuthenticationError){
								//Sessionless auth error!
								Debug.Log("[Connectivity] Session error during heartbeat - session must have expired, and will now be submitted for refreshing.");
								ResolveSessionErrors(link, new FuzzNetRequest[]{req});
							}
							else{
								//Welp, no checks caught our error
								Debug.LogError("[Connectivity] An unknown connection error has occurred while updating the load balancing list.");
							}
						}else{
							//Request completed successfully
							GetServerListResponse serviceSuppliedServerList = (GetServerListResponse)req.fuzznetResponse;
							
							//Update SelnoRelter endpoints
							link.SelnoRelter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());
							for(int i=0;i<serviceSuppliedServerList.serverList.Length;i++)
							{
								link.SelnoRelter.SafelyAddEndpoint(serviceSuppliedServerList.serverList[i]);
							}

							//Ensure we're using correct server time.
							FuzzNetTime.SynchroniseWithServerTime(serviceSuppliedServerList.dateTime);

							//Fire connectivity event
							link.SetToOnlineMode();
						}
						if(HasInternetCallback!=null)
							HasInternetCallback(req.fuzznetError==null);
					};
				getServerList.fuzznetRequestCompleteCallback = responseHandler;
				#endregion
			}else{
				//Doesn't support Ribbit load-balancing requests
				Debug.LogWarning("[Connectivity] Non-ribbit clusters are not currently supported - skipping SelnoRelter");
			}
		}
		
		bool ResolveSessionErrors(SelnoRelterLink link, FuzzNetRequest[] requests)
		{
			AuthenticatedSelnoRelter selnoRelter = link.SelnoRelter as AuthenticatedSelnoRelter;
			if(selnoRelter==null){
				Debug.LogError("[Connectivity] ResolveSessionErrors called on SelnoRelter which is not of type AuthenticatedSelnoRelter.");
				return false;
			}

			selnoRelter.Session = null;
			
			if(link.HasSessionRequiresReauthenticationEventListener())
			{
				if(m_RequestsToBeSentAfterSessionResolution!=null){
					m_RequestsToBeSentAfterSessionResolution.AddRange(requests);
				}else{
					m_RequestsToBeSentAfterSessionResolution = new List<FuzzNetRequest>();
					m_RequestsToBeSentAfterSessionResolution.AddRange(requests);
					
					link.FireOnSessionRequiresReauthentication(selnoRelter, success=>{
						if(success){
							//Session was refreshed OK - resent failed requests
							link.SelnoRelter.Send(m_RequestsToBeSentAfterSessionResolution.ToArray(),new BasicSelnoRelter.Options());
							
						}else{
							Debug.LogError("[Connectivity] OnSessionRequiresReauthentication handler was unable to restore session validity.");
							link.SetToOfflineMode();
						}
						m_RequestsToBeSentAfterSessionResolution = null;
					});
				}
				return true;
			}else{
				Debug.LogWarning("[Connectivity] OnSessionRequiresReauthentication has no listeners.");
				return false;
			}
		}
		
		/// <summary>
		/// Signs in again with the anonymous identifier and stores the resulting session on the linked SelnoRelter.
		/// OnComplete receives the sign in request once it has completed.
		/// </summary>
		public void RefreshSession(Action<FuzzNetRequest> OnComplete)
		{
			if(!(_linkedSelnoRelter.SelnoRelter is AuthenticatedSelnoRelter))
			{
				//Link's SelnoRelter isn't authenticated
				return;
			}

			AuthenticatedSelnoRelter lSelnoRelter = _linkedSelnoRelter.SelnoRelter as AuthenticatedSelnoRelter;

			SimpleSignIn signInRequest = new SimpleSignIn(AnonymousIdentifierManager.AnonymousIdentifier);
			signInRequest.IsFirstUseOfIdentifier = AnonymousIdentifierManager.AnonymousIdentifierIsProvisional;

			//Referesh session
			lSelnoRelter.Send(signInRequest);
			signInRequest.fuzznetRequestCompleteCallback=(reqB)=>{
				if(signInRequest.fuzznetError==null)
				{
					//Sign in succeeded
					SimpleSignInResponse identityResponse = (SimpleSignInResponse)signInRequest.fuzznetResponse;
					if(identityResponse.NewIdentifier!=null){
						//Got new identity, store it
						AnonymousIdentifierManager.OnNewIdentifierProvidedByServer(identityResponse.NewIdentifier);
					}else if(AnonymousIdentifierManager.AnonymousIdentifierIsProvisional){
						//We're using a new provisional identifier, and the server confirmed it.
						AnonymousIdentifierManager.ConfirmProvisionalIdentifier();
					}

					lSelnoRelter.Session = identityResponse;
				}
				OnComplete(signInRequest);
			};
		}

		/// <summary>
		/// Provide this callback to a UnityEngine GUI call to display connection status.
		/// Set IndicatorController.IsInsideDisplayableZone to show the connection status indicator.
		/// </summary>
		public class IndicatorController
		{
			public delegate void DisplayStatusChangeDelegate(bool showIndicator);
			public event DisplayStatusChangeDelegate OnDisplayStatusChange;
			bool _IsInsideDisplayableZone = false;
			SelnoRelterLink _SelnoRelterLink = null;
			
			public IndicatorController(SelnoRelterLink selnoRelterLink)
			{
				selnoRelterLink.OnConnectionDown+=OnConnectionChanged;
				selnoRelterLink.OnConnectionUp+=OnConnectionChanged;
				_SelnoRelterLink=selnoRelterLink;
			}
			
			public bool IsInsideDisplayableZone{
				set{
					_IsInsideDisplayableZone = value;
					StatusChangeOccured();
				}
			}
			
			void OnConnectionChanged(BasicSelnoRelter selnoRelter)
			{
				StatusChangeOccured();
			}

			void StatusChangeOccured()
			{
				if(OnDisplayStatusChange==null){
					//Nobody's listening
				}else
				if(_IsInsideDisplayableZone && !_SelnoRelterLink.CurrentlyOnline){
					OnDisplayStatusChange(true);
				}else{
					//Either online or we aren't in display area
					OnDisplayStatusChange(false);
				}
			}
		}
		
		public class SelnoRelterLink
		{
			public BasicSelnoRelter SelnoRelter;
			public ConnectivityMonitor Monitor;

			public float LastPollTime=0.0f;

			bool? _CurrentlyOnline = null;
			bool _SupportsRibbit;
			public bool CurrentlyOnline{
				get{
					return _CurrentlyOnline==null?false:(bool)_CurrentlyOnline;
				}
			}
			public List<string> InitialSeeds;
			
			public bool SupportsRibbit{
				get{
					return _SupportsRibbit;
				}
			}
			
			public SelnoRelterLink EnableRibbit(){
				_SupportsRibbit = true;
				InitialSeeds = new List<string>(SelnoRelter.endPointUrls.ToArray());
				return this;
			}
			

			//Handler for connection up event that is fired when this selnorelter enters into a connected state
			ConnectivityStatusChangeDelegate OnConnectionUpDelegate;
			public event ConnectivityStatusChangeDelegate OnConnectionUp{
				add {
					ConnectivityStatusChangeDelegate lOldDelegate;
					ConnectivityStatusChangeDelegate lNewDelegate;
					do {
						lOldDelegate = OnConnectionUpDelegate;
						lNewDelegate = (ConnectivityStatusChangeDelegate)Delegate.Combine(lOldDelegate, value);
					} while (System.Threading.Interlocked.CompareExchange(ref OnConnectionUpDelegate, lNewDelegate, lOldDelegate) != lOldDelegate);
				}
				remove {
					ConnectivityStatusChangeDelegate lOldDelegate;
					ConnectivityStatusChangeDelegate lNewDelegate;
					do {
						lOldDelegate = OnConnectionUpDelegate;
						lNewDelegate = (ConnectivityStatusChangeDelegate)Delegate.Remove(lOldDelegate, value);
					} while (System.Threading.Interlocked.CompareExchange(ref OnConnectionUpDelegate, lNewDelegate, lOldDelegate) != lOldDelegate);
				}
			}
			
			//Handler for connection down event that is fired when this selnorelter enters into a disconnected state
			ConnectivityStatusChangeDelegate OnConnectionDownDelegate;
			public event ConnectivityStatusChangeDelegate OnConnectionDown{
				add{
					ConnectivityStatusChangeDelegate lOldDelegate;
					ConnectivityStatusChangeDelegate lNewDelegate;
					do {
						lOldDelegate = OnConnectionDownDelegate;
						lNewDelegate = (ConnectivityStatusChangeDelegate)Delegate.Combine(lOldDelegate, value);
					} while (System.Threading.Interlocked.CompareExchange(ref OnConnectionDownDelegate, lNewDelegate, lOldDelegate) != lOldDelegate);
				}
				remove{
					ConnectivityStatusChangeDelegate lOldDelegate;
					ConnectivityStatusChangeDelegate lNewDelegate;
					do {
						lOldDelegate = OnConnectionDownDelegate;
						lNewDelegate = (ConnectivityStatusChangeDelegate)Delegate.Remove(lOldDelegate, value);
					} while (System.Threading.Interlocked.CompareExchange(ref OnConnectionDownDelegate, lNewDelegate, lOldDelegate) != lOldDelegate);
				}
			}
			
			//Handler for session invalid event that is fired when this selnorelter receives session invalid
			//from the remote server
			AttemptSessionReauthenticationDelegate OnSessionRequiresReauthenticationDelegate;
			public event AttemptSessionReauthenticationDelegate OnSessionRequiresReauthentication{
				add{
					AttemptSessionReauthenticationDelegate lOldDelegate;
					AttemptSessionReauthenticationDelegate lNewDelegate;
					do {
						lOldDelegate = OnSessionRequiresReauthenticationDelegate;
						lNewDelegate = (AttemptSessionReauthenticationDelegate)Delegate.Combine(lOldDelegate, value);
					} while (System.Threading.Interlocked.CompareExchange(ref OnSessionRequiresReauthenticationDelegate, lNewDelegate, lOldDelegate) != lOldDelegate);
				}
				remove{
					AttemptSessionReauthenticationDelegate lOldDelegate;
					AttemptSessionReauthenticationDelegate lNewDelegate;
					do {
						lOldDelegate = OnSessionRequiresReauthenticationDelegate;
						lNewDelegate = (AttemptSessionReauthenticationDelegate)Delegate.Remove(lOldDelegate, value);
					} while (System.Threading.Interlocked.CompareExchange(ref OnSessionRequiresReauthenticationDelegate, lNewDelegate, lOldDelegate) != lOldDelegate);
				}
			}

			public void SetToOnlineMode()
			{
				if(CurrentlyOnline==false)
				{
					//Server is online
					Debug.Log ("[Connectivity] Connection has come up.");
					_CurrentlyOnline = true;

					if(OnConnectionUpDelegate!=null){
						OnConnectionUpDelegate(SelnoRelter);
					}else{
						//Nobody cares
						Debug.LogWarning("[Connectivity] OnConnectionUp has no listeners.");
					}
				}
			}

			public void SetToOfflineMode()
			{
				if(CurrentlyOnline==true || _CurrentlyOnline==null)
				{
					//Server went offline
					Debug.Log ("[Connectivity] Connection has gone down.");
					_CurrentlyOnline = false;
					if(OnConnectionDownDelegate!=null){
						OnConnectionDownDelegate(SelnoRelter);
					}else{
						//Nobody cares
						Debug.LogWarning("[Connectivity] OnConnectionDown has no listeners.");
					}
				}else{
					Debug.Log ("[Connectivity] Connection is still down.");
				}
			}
			
			bool _waitingForSession=false;
			
			List<Action> _sessionPendingQueue = null;
			
			public void OnRequestPreSendCallback(FuzzNetRequest[] requests, BasicSelnoRelter.HandleCallbacksDelegate continueProcessing)
			{
				if(_waitingForSession){
					//Wait for session to become valid
					if(_sessionPendingQueue==null)_sessionPendingQueue = new List<Action>();
					_sessionPendingQueue.Add(()=>continueProcessing(requests));
					return;
				}
				
				//Carry on with request completion
				continueProcessing (requests);
			}

			public void ProcessSessionPendingQueue()
			{
				//Carry on after session
				_waitingForSession = false;
				if(_sessionPendingQueue!=null){
					for(int i=0;i<_sessionPendingQueue.Count;i++)
					{
						_sessionPendingQueue[i]();
					}
					_sessionPendingQueue = null;
				}
			}
			
			public void OnResponseCallback(FuzzNetRequest[] requests, BasicSelnoRelter.HandleCallbacksDelegate continueProcessing)
			{
				List<FuzzNetRequest> completedRequests = new List<FuzzNetRequest>(requests);
				
				bool networkError=false;
				bool sessionError=false;
				List<FuzzNetRequest> sessionRequiredRequests = new List<FuzzNetRequest>();
				
				bool sessionWasInvalid=false;
				
				//Evaluate requests for info
				for(int i=0;i<requests.Length;i++)
				{
					if(requests[i].fuzznetError==null && requests[i].fuzznetResponse==null)
					{
						//Request failed without triggering a SelnoRelError
						networkError = true;
					}

					//Ensures ordering of failed requests
					if(sessionWasInvalid||(requests[i].fuzznetError!=null && requests[i].fuzznetError is SessionAuthenticationError))
					{
						//Found session authentication error
						//Session is invalid, connection is online at least, but session needs reauthentication before proceeding

						sessionError = true;

						sessionWasInvalid = true;

						sessionRequiredRequests.Add(requests[i]);

						//Prevent normal response / request completion procedure
						completedRequests.Remove(requests[i]);
					}
				}

				//Handle info appropriately
				if(networkError)
				{
					//Connection/service is down
					SetToOfflineMode();
					LastPollTime = 0.0f;
				}

				if(sessionError)
				{
					//Session/permission error
					sessionError = true;
					Monitor.ResolveSessionErrors(this, sessionRequiredRequests.ToArray());
				}
				
				//Proceed with normal response handling
				if(completedRequests.Count > 0)
					continueProcessing(completedRequests.ToArray());
			}
			
			public bool HasSessionRequiresReauthenticationEventListener()
			{
				return OnSessionRequiresReauthenticationDelegate!=null;
			}
			
			public void FireOnSessionRequiresReauthentication(AuthenticatedSelnoRelter selnoRelter, Action<bool> sessionReauthenticationComplete)
			{
				OnSessionRequiresReauthenticationDelegate(selnoRelter, (success)=>{
					sessionReauthenticationComplete(success);
					ProcessSessionPendingQueue();
				});
				_waitingForSession = true;
			}
		}
	}
}
