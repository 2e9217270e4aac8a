using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.Serialization;
using EvneDor;
using Debug = UnityEngine.Debug;


namespace MessageScreens
{
	public class MessageManager : SingletonMonoBehaviour<MessageManager>
	{
		public MessageSpaceData[] m_MsgSpaceData;
		private MessageSpaceModel[] m_MsgSpaces;
		
		bool m_CheckedServerOverrides = false;

		private List<MessageData> _messageQueue = new List<MessageData>();
		private List<MessageData> _activeMessages = new List<MessageData>();
		private string debugPrioritisePanel;

		private static DebugWindow debugWin = new DebugWindow();

		//--------------------------------------------------
		public MessageSpaceData FindMsgSpaceData( string lSpaceName )
		{
			for( int i = 0; i < m_MsgSpaceData.Length; i++ )
			{
				if( m_MsgSpaceData[i].m_SpaceName == lSpaceName )
				{
					return m_MsgSpaceData[i];
				}
			}
			
			return null;
		}

		//--------------------------------------------------
		public MessageSpaceModel FindMsgSpace( string lSpaceName )
		{
			for( int i = 0; i < m_MsgSpaces.Length; i++ )
			{
				if( m_MsgSpaces[i].SpaceName == lSpaceName )
				{
					return m_MsgSpaces[i];
				}
			}
			
			return null;
		}
		
		private bool m_TutorialComplete;
		public bool TutorialComplete {
			get {
				return m_TutorialComplete;
			}
		}

		[FormerlySerializedAs("MessageTypes")]
		public List<MessageTypeData> MessagePriorities;

		public void Start()
		{
			UI.Instance.OnPanelEnabled += UIPanelEnabled;
			UI.Instance.OnPanelDisabled += UIPanelDisabled;

			CreateMessageSpacesFromData();

			// Subscribe to values updated
			HTR2GlobalConfig.Instance.OnValuesUpdated +=
				() =>
			{
				m_CheckedServerOverrides = false;
			};

			// Make sure all slots can be found.
			for( int i = 0; i < MessagePriorities.Count; i++ ) 
			{
				var msgType = MessagePriorities[i];
				for (int j = 0; j < msgType.screenData.Count; j++) {
					var screenData = msgType.screenData [j];

					if (string.IsNullOrEmpty(screenData.messagePanelName))
						continue;

					if (UI.Instance.GetPanel(screenData.messagePanelName) == null)
						Debug.LogError(string.Format("[MessageMgr] Could not find message panel with name: {0} for space: {1} in messageType:{2}", screenData.messagePanelName, screenData.presentationSpaceName, msgType.typeName));

				}
			}

		}

		//--------------------------------------------------
		private void CreateMessageSpacesFromData()
		{
			m_MsgSpaces = new MessageSpaceModel[m_MsgSpaceData.Length];
			
			for( int i = 0; i < m_MsgSpaceData.Length; i++ )
			{
				m_MsgSpaces[i] = new MessageSpaceModel( m_MsgSpaceData[i] );
			}
		}

		private void UIPanelDisabled(UIPanel pPanel)
		{
			// Remove from active messages and set down-time timer.
			for (int i = _activeMessages.Count; --i >= 0;)
			{
				if (_activeMessages[i].messagePanelName == pPanel.name)
				{
					SingletonMonoBehaviour<User>.Instance.SetSetting("MM_" + _activeMessages[i].messageTypeName, (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
					_activeMessages.RemoveAt(i);
				}
			}
		}

		private void UIPanelEnabled(UIPanel pPanel)
		{
		}

		public void CreateMessage(string pMessageTypeName)
		{
			CreateMessage(pMessageTypeName, null);
		}

		public void CreateMessage(string pMessageTypeName, object pMessageData)
		{
			MessageTypeData msgType = MessagePriorities.Find(t => t.typeName == pMessageTypeName);
			
			if (msgType == null)
			{
				Debug.LogError("[MessageManager] Unknown messageType: " + pMessageTypeName);
				return;
			}
			
			MessageData msg = new MessageData{ messageTypeName = pMessageTypeName, messageData = pMessageData};
			
			// Add message to each screen that can show it
			for (int i = 0; i < msgType.screenData.Count; i++)
			{
				if (msgType.screenData[i].enabled)
				{	
					if (!string.IsNullOrEmpty(msgType.screenData[i].messagePanelName))
					{
						var msgController = GetMessageInterface(msgType.screenData[i].messagePanelName);

						if (msgController != null)
						{
							msgController.MessageSetup(msg);
						}
					}
					else 
					{
						Debug.LogError(string.Format("[MessageMgr] Expected non-empty messagepanel name in ScreenData for space: {0} for messageType: {1}", msgType.screenData[i].presentationSpaceName, msgType.typeName));
					}
				}
			}
			
			// Only add a message once to the message queue
			foreach (MessageData existingMsg in _messageQueue)
			{
				if (existingMsg.messageTypeName == pMessageTypeName)
				{
					// Skip, a message of this type is already queued.
					return;
				}
			}
			
			_messageQueue.Add(msg);
		}

		public bool IsDebugMessagePending
		{
			get
			{
				return debugPrioritisePanel != null;
			}
		}
		public void Update()
		{
			if (_activeMessages.Count > 0)
				return;

			if (_messageQueue.Count == 0)
			{
				return;
			}
			if (UIScreen.TopScreen == null)
				return;

			var managedtop = UIScreen.TopScreen as IMessageManagerSpace;
			
			if (managedtop == null)
				return;

			if (!managedtop.AllowMessageManagerMessages)
				return;

			TryShowMessage(managedtop.MessageManagerSpaceName);
		}

		//--------------------------------------------------
		/// <summary>
		/// Actually shows the message if one is available for the specificed space
		/// </summary>
		/// <param name="lSpaceName"></param>
		/// <returns>true if there's a message to show</returns>
		public bool TryShowMessage( string lSpaceName )
		{
			MessageSpaceModel msgSpace = this.FindMsgSpace( lSpaceName );
			
			MessageData messageData;
			if( msgSpace != null && TryPrepareNextMessage( msgSpace, out messageData) )
			{
				var screenData = messageData.messagePriorityRef.FindScreenData(lSpaceName);

				// Show Panel with optional delay
				if (screenData.showDelay > 0)
					this.InvokeFF("DelayedShowPanelCallback", screenData.showDelay, messageData);
				else
					messageData.GetUIScreen().ShowMenu();
				
				return true;
			}
			
			return false;
		}

		public bool TryPrepareNextMessageScreen(string messageSpaceName, out UIScreen screenToShow)
		{
			var space = FindMsgSpace(messageSpaceName);

			if (space == null)
			{
				Debug.LogError("[MessageMgr] Unknown message space name:" + messageSpaceName);
				screenToShow = null;
				return false;
			}

			MessageData messageData;
			if (TryPrepareNextMessage(space, out messageData))
			{
				screenToShow = messageData.GetUIScreen();
				return true;
			}
			
			screenToShow = null;
			return false;
		}

		private bool TryPrepareNextMessage( MessageSpaceModel lMessageSpace, out MessageData messageData )
		{
			if( _messageQueue.Count > 0 )
			{
				// Determine the message order here
				// Loop through queue to find highest priority message in this space
				int start = 0;
				int end = MessagePriorities.Count;

				// Drop back our loop iterations to resemble one iteration if debugging.
				if (IsDebugMessagePending)
				{
					start = MessagePriorities.FindIndex (t => t.typeName == debugPrioritisePanel);

					if (start != -1)
						end = start + 1;
					else
					{
						start = 0;
						debugPrioritisePanel = null;
					}
					
				}


				for (int i = start; i < end; i++)
				{ 
					// Can we show this type of message yet? (Messages prior to tutorial completition are for new users only)
					if (!TutorialComplete && !MessagePriorities[i].allowBeforeTutorial && !IsDebugMessagePending)
						continue;

					if (MessagePriorities[i].disabled)
						continue;

					var screenData = MessagePriorities[i].FindScreenData(lMessageSpace.SpaceName);
					if (screenData != null)
					{
						// Yay - we've got a message data for this situation
						for( int j = 0; j < _messageQueue.Count; j++ ) 
						{
							messageData = _messageQueue[j];
							if (messageData.messageTypeName == MessagePriorities[i].typeName)
							{
								messageData.messagePriorityRef = MessagePriorities[i];
								// This is a message for our current situation, but first let's check that we haven't hit the current quota for this space
								if (lMessageSpace.MaxMessageCountReached() && !messageData.messagePriorityRef.ignoreMessageLimit)
									continue;
								
								// The message space has room for this message so let's now check if we're allowed to show the message yet
								if (ReadyToDisplayMessage(lMessageSpace, messageData, MessagePriorities[i], screenData))
								{
									messageData.messagePanelName = screenData.messagePanelName;
									// Is ready to display so let's set it up…
									_activeMessages.Add (messageData);
									_messageQueue.Remove(messageData);
									if (!messageData.messagePriorityRef.ignoreMessageLimit)
										lMessageSpace.OnMessageShown();
									// Call non-UI functions for the message screen
									var msgController = GetMessageInterface(screenData.messagePanelName);
									if (msgController != null)
										msgController.OnMessageManagerWillShow();

									// Clear out debug request - we're sorted.
									if (debugPrioritisePanel == MessagePriorities[i].typeName)
										debugPrioritisePanel = null;

									return true;
								}
								else if (messageData.messagePriorityRef.removeIfNotReady)
								{
									// This message won't be shown at any time in the future so it can be removed from the list
									_messageQueue.Remove(messageData);

									// Clear out debug request - we stuffed.
									if (debugPrioritisePanel == MessagePriorities[i].typeName)
										debugPrioritisePanel = null;

									j--;
								}
							}
						}
					}
				}
			}
			messageData = null;
			return false;
		}
		
		public UIScreen GetScreen( string panelName )
		{
			var msgPanel = UI.Instance.GetPanel(panelName);

			if (msgPanel == null)
				return null;
			
			return msgPanel.transform.parent.GetComponentInParent<UIScreen>();
		}
		
		public void DelayedShowPanelCallback(MessageData msg)
		{
			// If we are still within an appropriate space, show.
			if (UIScreen.TopScreen != null)
			{
				var topScreen = UIScreen.TopScreen as IMessageManagerSpace;

				if (topScreen != null && topScreen.AllowMessageManagerMessages && msg.messagePriorityRef.FindScreenData(topScreen.MessageManagerSpaceName) != null)
				{
					msg.GetUIScreen().ShowMenu();
					return;
				}
			}

			// Otherwise re-queue the message quietly
			_activeMessages.Remove(msg);
			CreateMessage(msg.messageTypeName, msg.messageData);
		}


		/// <summary>
		/// Check if message should be displayed, at what time
		/// </summary>
		/// <param name="pMsgSpace">Message space container</param>
		/// <param name="pMsg">Message data container</param>
		/// <param name="pMsgType">Message type data container</param>
		/// <returns>True if the message has passed all checks and can be displayed</returns>
		private bool ReadyToDisplayMessage(MessageSpaceModel pMsgSpace, MessageData pMsg, MessageTypeData pMsgType, ScreenData pScreenData)
		{
			// Debug messages are allowed to ignore the checks, because the user has requested it.
			if (!IsDebugMessagePending)
			{
				// Check is user is allowed to see this message again so soon
				long timestamp = 0;
				SingletonMonoBehaviour<User>.Instance.GetSetting("MM_" + pMsg.messageTypeName, out timestamp);
                long ticks = new DateTime(1970, 1, 1).Ticks;
				DateTime lastShown = new DateTime((timestamp * TimeSpan.TicksPerMillisecond) + ticks, DateTimeKind.Utc);
                
				if (DateTime.UtcNow - lastShown <= TimeSpan.FromHours(pMsgType.displayBlackout))
				{
					return false;
				}

				// Has the initial criteria been met (i.e. minimum runs & time played) since the app was first used?
				int noOfRuns = 0;
				SingletonMonoBehaviour<User>.Instance.GetSetting("NumberOfRuns", out noOfRuns);

				long firstPlayedTimestamp = 0;
				SingletonMonoBehaviour<User>.Instance.GetSetting("FirstPlayedDate", out firstPlayedTimestamp);
				long firstRequiredShowDateUTC = firstPlayedTimestamp + (long)(pMsgType.firstShownHours * 1000 * 60 * 60);
				long firstPlayedMsec = FuzzNetTime.DateTimeToEpoch(DateTime.Now, false);

				if (noOfRuns < pMsgType.firstShownRuns || firstPlayedMsec < firstRequiredShowDateUTC)
				{
					return false;
				}

				// Now that the global constraints are passed, check that this screen is allowable
				if (pMsgSpace.VisitCount <= 1 && !pScreenData.showOnFirstVisit)
				{
					return false;
				}
			}

			// Check with message controller that message is ready to go also
			IMessage msgController = GetMessageInterface(pScreenData.messagePanelName);
			if (msgController != null)
			{
				return msgController.ReadyToDisplayMessage();
			}
			
			return true;
		}

		/// <summary>
		/// Get IMessage interface on message object.  This can be on the panel itself or the UIScreen
		/// </summary>
		/// <param name="messagePanelName"></param>
		/// <returns></returns>
		private IMessage GetMessageInterface(string messagePanelName)
		{
			var panel = UI.Instance.GetPanel(messagePanelName);

			if (panel != null)
			{

				// First look for it on parent (normal case)
				if (panel.transform.parent)
				{
					var pscreen = panel.transform.parent.GetComponent < UIScreen > ();

					if (pscreen && pscreen is IMessage)
						return pscreen as IMessage;
				}

				// Now look for it on panel
				var components = panel.GetComponents < Component > ();
				for (int i = 0; i < components.Length; i++)
				{
					if (components [i] is IMessage)
						return components [i] as IMessage;
					
				}

				Debug.LogError("[MessageMgr] Expected to find IMessage interface implemented on UIScreen with panel: " + messagePanelName);
			}
			else 
			{
				Debug.LogError("Unable to locate panel of name: " + messagePanelName);
			}

			return null;
		}

		public void SetTutorialComplete(bool lComplete)
		{
			m_TutorialComplete = lComplete;
		}
		
		private MessageTypeData LookupMessagePriority(string messageTypeName)
		{
			for (int i = 0; i < MessagePriorities.Count; i++)
			{
				if (MessagePriorities[i].typeName == messageTypeName)
				{
					return MessagePriorities[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Signal the space has been visited. Resets all the max counter limits.
		/// </summary>
		/// <param name="space"></param>
		public void MarkSpaceAsVisited(string lMsgSpaceName )
		{
			var mspace = FindMsgSpace( lMsgSpaceName );
			if (mspace != null)
			{
				mspace.OnSpaceVisited();
			}
			else
			{
				Debug.LogError("[MessageMgr] ResetTriggerEvent Message space name is unknown:" + lMsgSpaceName);
			}

			TryUpdateServerOverrides();
		}

		void TryUpdateServerOverrides()
		{
			if (!m_CheckedServerOverrides)
			{
				Dictionary<string, object> serverData = SingletonMonoBehaviour < HTR2GlobalConfig >.Instance.MessageManagementData;

				if (serverData != null)
				{
					m_CheckedServerOverrides = true;
					// Message spaces
					if(serverData.ContainsKey("MessageSpaceData"))
					{
						var serverMsgSpaces = serverData["MessageSpaceData"] as List<object>;
						for (int i = 0; i < serverMsgSpaces.Count; i++)
						{
							var serverMsgSpace = serverMsgSpaces[i] as Dictionary<string, object>;
							// Find serverSpace name in local message spaces
							string space = serverMsgSpace["SpaceName"] as string;
							var localMsgSpace = FindMsgSpaceData(space);
							if  (localMsgSpace != null)
							{
								localMsgSpace.m_MaxMessagesPerSpace = (int)JSONDictHelper.GetAsFloat(serverMsgSpace ["MaxMessagesPerSpace"], 0f);
							}
							
						}
					}
					if(serverData.ContainsKey("MessageData"))
					{
						var serverMsgData = serverData["MessageData"] as List<object>;
						
						List<MessageTypeData> serverMessagePriorities = new List<MessageTypeData>();

						for (int i = 0; i < serverMsgData.Count; i++)
						{
							var serverMessage = serverMsgData[i] as Dictionary<string, object>;
							var localMessage = _GetPriorityFromName(serverMessage["MessageType"] as string);
							if (localMessage != null)
							{
								if (serverMessage.ContainsKey("Disabled"))
								{
									localMessage.disabled = bool.Parse(serverMessage["Disabled"].ToString());
								}
								else 
								{
									localMessage.disabled = false;
								}
								JSONDictHelper.SafeTryGet(serverMessage, "MinHours", ref localMessage.firstShownHours);
								JSONDictHelper.SafeTryGet(serverMessage, "MinRuns", ref localMessage.firstShownRuns);
								JSONDictHelper.SafeTryGet(serverMessage, "FrequencyHours", ref localMessage.displayBlackout);
								JSONDictHelper.SafeTryGet(serverMessage, "AllowBeforeTutorial", ref localMessage.allowBeforeTutorial, false);
								JSONDictHelper.SafeTryGet(serverMessage, "IgnoreMessageLimit", ref localMessage.ignoreMessageLimit, false);
								if (serverMessage.ContainsKey("ScreenData"))
								{
									var serverScreenDatas = serverMessage["ScreenData"] as List<object>;
									for (int j = 0; j < serverScreenDatas.Count; j++)
									{
										var serverScreenData = serverScreenDatas[j] as Dictionary<string, object>;
										string space = serverScreenData["SpaceName"] as string;
										var localScreenData = localMessage.FindScreenData(space, true);
										if (localScreenData != null)
										{
											JSONDictHelper.SafeTryGet(serverScreenData, "Enabled", ref localScreenData.enabled);
											JSONDictHelper.SafeTryGet(serverScreenData, "ShowOnFirstVisit", ref localScreenData.showOnFirstVisit, false);
											JSONDictHelper.SafeTryGet(serverScreenData, "ShowDelay", ref localScreenData.showDelay, false);
										}
									}
								}
								serverMessagePriorities.Add(localMessage);
							}
						}
						for (int i = 0; i < MessagePriorities.Count; i++)
						{
							if (!serverMessagePriorities.Contains(MessagePriorities[i]))
							{
								MessagePriorities[i].disabled = true; // disable the message, so that it is not accosiated to some messagespace in the way it was before
								serverMessagePriorities.Add(MessagePriorities[i]);
							}
						}
						// Update message
						MessagePriorities = serverMessagePriorities;
					}
				}
			}
		}

		MessageTypeData _GetPriorityFromName (string lMessageName)
		{
			for (int i = 0; i < MessagePriorities.Count; i++)
			{
				if (MessagePriorities [i].typeName.Equals(lMessageName, StringComparison.OrdinalIgnoreCase))
					return MessagePriorities [i];
			}

			return null;
		}

		[Serializable]
		public class MessageTypeData
		{
			public string typeName;
			public float displayBlackout;
			public bool removeIfNotReady;
			public bool allowBeforeTutorial;
			public float firstShownHours;
			public float firstShownRuns;
			public bool disabled;
			public bool ignoreMessageLimit;
			public List<ScreenData> screenData = new List<ScreenData>();
			
			public override string ToString()
			{
				return "{MessageTypeData:" + typeName + "}";
			}
			

			public ScreenData FindScreenData(string spaceName, bool includeDisabled = false)
			{
				for (int i = 0; i < screenData.Count; i++)
				{
					
					if (screenData[i].enabled || includeDisabled)
					{
						if (screenData[i].presentationSpaceName == spaceName)
							return screenData[i];
					}
				}
				
				return null;
			}
		}
		
		//-----------------------------------------------------------------------------------
		// Message Data
		// Contains data that pertains to a single message of a specific MessageType
		public class MessageData
		{
			public string messageTypeName;
			public string messagePanelName;
			public object messageData;
			private MessageTypeData _messagePriorityRef;
			public MessageTypeData messagePriorityRef
			{
				get
				{
					if (_messagePriorityRef == null)
						_messagePriorityRef = SingletonMonoBehaviour<MessageManager>.Instance.LookupMessagePriority(messageTypeName);

					return _messagePriorityRef;
				}
				set
				{
					_messagePriorityRef = value;
				}
			}

			public UIScreen GetUIScreen()
			{
				var panel = UI.Instance.GetPanel(messagePanelName);
				if (panel)
					return panel.GetComponentInParent < UIScreen > ();
				
				Debug.LogError("[MessageMgr] Expected to find UIScreen for message:" + messagePanelName);
				return null;
			}

			public override string ToString()
			{
				return "{MessageData:" + messageTypeName + "}";
			}
		}
		
		//-----------------------------------------------------------------------------------
		// Message space data - this is the container used to specify how many messages can be
		// shown in a space in total
		[Serializable]
		public class MessageSpaceData
		{
			[Tooltip("This can be a UI Panel name which would be triggered automatically when that panel shows, or a space name that is manually requested by code")]
			public string m_SpaceName;
			
			[Tooltip("How many times this can appear in the space before the space's max message counters are reset.")]
			public int	m_MaxMessagesPerSpace;
		}
		
		//-----------------------------------------------------------------------------------
		[Serializable]
		public class ScreenData
		{
			public bool enabled;
			public string presentationSpaceName;
			public string messagePanelName;
			public float showDelay = 0;
			public bool showOnFirstVisit = true;
		}
		
		//-----------------------------------------------------------------------------------
		// Message space data
		// Contains dynamic message space data that's used while the game is running
		public class MessageSpaceModel
		{
			public string SpaceName { get { return m_Data.m_SpaceName; } }
			public int VisitCount { get { return m_VisitCount; } }


			public MessageSpaceModel(MessageSpaceData lData)
			{
				m_Data = lData;
			}

			public bool MaxMessageCountReached()
			{
				return m_MessageCount >= m_Data.m_MaxMessagesPerSpace;
			}

			public void OnMessageShown()
			{
				m_MessageCount++;
			}

			public void OnSpaceVisited()
			{
				m_VisitCount++;
				ResetMessageCount();
			}

			public void ResetMessageCount()
			{
				m_MessageCount = 0;
			}

			private MessageSpaceData m_Data;
			private int m_MessageCount;
			private int m_VisitCount;
		}

		public void OnNewRunStarted()
		{
			if( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
			{
				int numberOfRuns = SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("NumberOfRuns", 1);
			}
		}

		public void TestMessage(string messageType)
		{
			var msgData = LookupMessagePriority(messageType);

			// Look for existing debug request and log + error if there' already one
			if (IsDebugMessagePending)
			{
				Debug.LogWarning("[MessageManager] Overriding debug prioritisePanel from:" + debugPrioritisePanel + " to " + messageType);
			}

			debugPrioritisePanel = messageType;

			// Close all open windows
			for (int i = _activeMessages.Count; --i >= 0;)
			{
				_activeMessages[i].GetUIScreen().HideMenu();
			}
			_activeMessages.Clear();

			object msgData2 = null;

            IMessage msgIface = null;
            for( int i=0; i < msgData.screenData.Count; i++ )
            {
			    var ghostPanel = GetMessageInterface(msgData.screenData[i].messagePanelName);
			    if (ghostPanel != null)
			    {
				    var ghostSpace = FindMsgSpace(msgData.screenData[i].presentationSpaceName);
				    if (ghostSpace != null)
				    {
					    ghostSpace.ResetMessageCount();
				    }

				    ghostPanel.OnTestMessage(out msgData2);
                    break;
			    }

                Debug.LogError("[MessageManager] Expected Message Panel:" + msgData.screenData[i].messagePanelName + " to implement IMessage interface for message type:" + messageType);
            }

            CreateMessage(messageType, msgData2);
		}

		private void DrawDebugWindow(int pWindowId)
		{
			if (debugWin.id == pWindowId)
			{
				GUILayout.BeginVertical ("Box");
				GUILayout.BeginVertical("Box");
				
				GUILayout.Label("- Test Message Types -");
				GUILayout.Space(4);
				var messageTypeLabels = MessagePriorities.Select(type => type.typeName).ToArray();
				int existingPanelIndex = GUILayout.SelectionGrid(-1, messageTypeLabels, 1);
				if (existingPanelIndex != -1)
				{
					TestMessage(messageTypeLabels[existingPanelIndex]);
				}
				
				GUILayout.EndVertical();
				GUILayout.Space(4);


				GUILayout.BeginVertical ("Box");
				GUILayout.Label(string.Format("- Queue: {0}-", _messageQueue.Count));
				var typeQueue = new StringBuilder();
				for (int i = 0; i < _messageQueue.Count; i++)
				{
					typeQueue.Append(_messageQueue[i].messageTypeName);
					typeQueue.Append(", ");
					
				}
				GUILayout.Label(typeQueue.ToString());
				GUILayout.EndVertical ();

				
				if (GUILayout.Button("Close"))
				{
					ToggleDebugWindow ();
				}
				
				GUILayout.EndVertical ();
				GUI.DragWindow();
			}
		}

		public void ToggleDebugWindow()
		{
		}

		[System.Diagnostics.Conditional("MESSAGE_MGR_LOG")]
		static void DebugLog(string lLog)
		{
			Debug.Log(string.Format("[MessageManager]{0}", lLog));
		}

		[System.Diagnostics.Conditional("MESSAGE_MGR_LOG")]
		static void DebugLogWarning(string lLog)
		{
			Debug.LogWarning(string.Format("[MessageManager]{0}", lLog));
		}

		[System.Diagnostics.Conditional("MESSAGE_MGR_LOG")]
		static void DebugLogError(string lLog)
		{
			Debug.LogError(string.Format("[MessageManager]{0}", lLog));
		}
		private class DebugWindow
		{
			public int id;
			public Rect window;
			public bool show;
			public string selectedType;
		}


	}

}
