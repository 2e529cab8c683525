/*
 * SmartPairingManager is a process-wide singleton that connects the desktop to a room device over
 * one of two paths, room control or PPCIP, chosen by CurrentSmartPairingMode. The constructor
 * first creates an empty ConnectItem. It then subscribes to the service engine's device-list
 * dispatcher and to both path managers, which are fetched lazily and given the current
 * ConnectItem. Incoming events update the shared status fields and are re-raised to this class's
 * own subscribers, with this object as sender in most cases. Events from the path that is not the
 * active mode are dropped or sent to separate "PPCIP in room control" events, unless the mode is
 * None. Content requests from room control are carried out through PPCIP.
 */
namespace RealPresenceDesktop.Model.SmartPairing{
	using System;
	using System.Collections.Generic;
	using RealPresenceDesktop.Model.SmartPairing.RoomControlManager;
	using RealPresenceDesktop.Model.SmartPairing.PPCIP;
	using RealPresenceDesktop.ServiceEngine;
	using RealPresenceDesktop.XMLAPI.schema;
	using RealPresenceDesktop.Model.Preference;
	using RealPresenceDesktop.Utilities;

	/// <summary>
	/// Callers reach the instance through SharedInstance, since the constructor is private.
	/// </summary>
	class SmartPairingManager: ISmartPairingManager
	{
		#region PrivateMembers

		/// <summary>
		/// Created by the first SharedInstance call and returned by every later call.
		/// </summary>
		private static SmartPairingManager _sharedInstance;

		#region RoomControl Events
		/// <summary>
		/// Backing delegates for the public events declared further down; each stays null while
		/// nobody is subscribed, so every raise is guarded by a null check.
		/// </summary>
		private EventHandler _roomDeviceConnectTimeoutEventHandler;
		/// <summary>
		/// Raised instead of the normal timeout when PPCIP times out while the active mode is not
		/// PPCIP.
		/// </summary>
		private EventHandler _ppcipInRoomControlConnectTimeoutEventHandler;
		private EventHandler _roomDeviceConnectingEventHandler;
		private EventHandler _roomDeviceConnectedEventHandler;
		private EventHandler _roomDeviceDisconnectedEventHandler;
		private EventHandler _ppcipConnectingInRoomControlEventHandler;
		private EventHandler _ppcipConnectedInRoomControlEventHandler;
		private EventHandler _ppcipDisconnectedInRoomControlEventHandler;
		private EventHandler<RoomDeviceArrayUpdateEventArgs> _roomDeviceArrayUpdatedEventHandler;
		private EventHandler<RoomDeviceConnectionAuthenticationEventArgs> _roomDeviceConnectionAuthenticationChangedEventHandler;
		private EventHandler<RoomDeviceInfoChangedEventArgs> _roomDeviceInfoChangedEventHandler;
		private EventHandler<RoomDeviceConnectionStatusChangedEventArgs> _roomDeviceConnectionStatusChangedEventHandler;
		private EventHandler<PlayContentStatusChangedEventArgs> _playContentStatusChangedEventHandler;
		private EventHandler<RoomDeviceCallStatusChangedEventArgs> _RoomDeviceCallStatusChangedEventHandler;

		#endregion

		#region status
		/// <summary>
		/// Call, connection and playback status are cached here by the event handlers, so the
		/// read-only properties can answer without querying the path managers.
		/// </summary>
		private RoomDeviceCallStatus _callStatus = RoomDeviceCallStatus.Disconnected;
		private RoomDeviceConnectionStatus _connectionStatus = RoomDeviceConnectionStatus.Disconnected;
		/// <summary>
		/// Every handler that changes _connectionStatus first copies the old value here, so this
		/// holds the status from just before the latest change.
		/// </summary>
		private RoomDeviceConnectionStatus _lastConnectionStatus = RoomDeviceConnectionStatus.Disconnected;

		private PlayContentStatus _playContentStatus = PlayContentStatus.Stopped;
		#endregion
		private bool _isDiscoveringDevices = false;

		private SmartPairingMode _smartPairingMode = SmartPairingMode.None;
		private bool _isAutoAnswerEnabled = false;

		/// <summary>
		/// Null until the constructor assigns a fresh ConnectItem, which happens before the
		/// RoomControl and PPCIP getters first run.
		/// </summary>
		private ConnectItem _connectItem = null;
		#region IRoomControlManager

		private IRoomControlManager _roomControl;
		/// <summary>
		/// Fetches the room control singleton on first access and hands it the current connect
		/// item; later reads reuse the cached reference.
		/// </summary>
		public IRoomControlManager RoomControl
		{
			get{
				if (_roomControl == null)
				{
					_roomControl = RoomControlManager.RoomControlManager.SharedInstance();
					_roomControl.CurrentConnectItem = CurrentConnectItem;
				}
				return _roomControl;
			}
		}
		#endregion

		#region IPPCIPManager
		private IPPCIPManager _ppcip;
		/// <summary>
		/// Same lazy pattern as RoomControl, using the PPCIP singleton.
		/// </summary>
		public IPPCIPManager PPCIP
		{
			get{
				if (_ppcip == null)
				{
					_ppcip = PPCIPManager.SharedInstance();
					_ppcip.CurrentConnectItem = CurrentConnectItem;
				}
				return _ppcip;
			}
		}
		#endregion

		#region ISmartPairingHistoryManager
		private ISmartPairingHistoryManager _historyManager;
		/// <summary>
		/// Fetched only when first read; nothing else in this class uses it.
		/// </summary>
		public ISmartPairingHistoryManager HistoryManager
		{
			get{
				if (_historyManager == null)
				{
					_historyManager = SmartPairingHistoryManager.SharedInstance();
				}
				return _historyManager;
			}
		}
		#endregion

		#region SmartPairingList
		/**
		* @internal
		* @brief Smart Pairing
		*
		*/
		private List<SmartPairingItem> _smartPairings = new List<SmartPairingItem>();
		#endregion


		#endregion

		#region PublicMethods
		/**
		* @internal
		* @brief static method to get the one and only instance of the SmartPairingManager object.
		* @return The one and only instance of the SmartPairingManager object.
		*/
		public static SmartPairingManager SharedInstance(){
			// Lazy creation: the constructor runs only on the first call.
			if (_sharedInstance == null){
				_sharedInstance = new SmartPairingManager();
			}
			return _sharedInstance;
		}
		#endregion

		#region Constructors ---
		private SmartPairingManager(){
			// Must come before registerEvents, because registerEvents touches RoomControl and
			// PPCIP, whose getters copy CurrentConnectItem into the managers; reversing the order
			// would hand them null.
			CurrentConnectItem = new ConnectItem();
			registerEvents();
		}

		#region EventManager

		/// <summary>
		/// Removes exactly the handlers that registerEvents adds; the two lists must be kept in
		/// step, or a handler would remain attached.
		/// </summary>
		private void unregisterEvents()
		{
			IRoomControlEventDispatcher eventDispatcher = ServiceEngineFactory.Instance().GetRoomControlEventDispatcher();
			eventDispatcher.RoomDeviceArrayUpdateReceived -= SmartPairing_RoomDeviceArrayUpdateReceived;
			
			RoomControl.RoomDeviceConnectTimeout -= RoomControl_RoomDeviceConnectTimerout;			
			RoomControl.RoomDeviceConnectionAuthenticationChanged -= RoomControl_RoomDeviceConnectionAuthenticationChanged;			
			RoomControl.RoomDeviceConnectionStatusChanged -= RoomControl_RoomDeviceConnectionStatusChanged;			
			RoomControl.RoomDeviceInfoChanged -= RoomControl_RoomDeviceInfoChanged;			
			RoomControl.RoomDeviceContentRequestChanged -= RoomControl_RoomDeviceContentRequestChanged;	
			RoomControl.RoomDeviceCallStatusChanged -= RoomControl_RoomDeviceCallStatusChanged;		

			PPCIP.RoomDeviceConnectTimeout -= PPCIP_RoomDeviceConnectTimerout;			
			PPCIP.PlayContentStatusChanged -= PPCIP_PlayContentStatusChanged;
			PPCIP.RoomDeviceConnectionAuthenticationChanged -= PPCIP_RoomDeviceConnectionAuthenticationChanged;			
			PPCIP.RoomDeviceConnectionStatusChanged -= PPCIP_RoomDeviceConnectionStatusChanged;			
			PPCIP.RoomDeviceInfoChanged -= PPCIP_RoomDeviceInfoChanged;			
		}
		/// <summary>
		/// Subscribes to the dispatcher's device-list updates, six room control events and five
		/// PPCIP events.
		/// </summary>
		private void registerEvents(){
			IRoomControlEventDispatcher eventDispatcher = ServiceEngineFactory.Instance().GetRoomControlEventDispatcher();
			eventDispatcher.RoomDeviceArrayUpdateReceived += SmartPairing_RoomDeviceArrayUpdateReceived;

			RoomControl.RoomDeviceConnectTimeout += RoomControl_RoomDeviceConnectTimerout;			
			RoomControl.RoomDeviceConnectionAuthenticationChanged += RoomControl_RoomDeviceConnectionAuthenticationChanged;			
			RoomControl.RoomDeviceConnectionStatusChanged += RoomControl_RoomDeviceConnectionStatusChanged;			
			RoomControl.RoomDeviceInfoChanged += RoomControl_RoomDeviceInfoChanged;			
			RoomControl.RoomDeviceContentRequestChanged += RoomControl_RoomDeviceContentRequestChanged;	
			RoomControl.RoomDeviceCallStatusChanged += RoomControl_RoomDeviceCallStatusChanged;
				
			PPCIP.RoomDeviceConnectTimeout += PPCIP_RoomDeviceConnectTimerout;			
			PPCIP.PlayContentStatusChanged += PPCIP_PlayContentStatusChanged;
			PPCIP.RoomDeviceConnectionAuthenticationChanged += PPCIP_RoomDeviceConnectionAuthenticationChanged;			
			PPCIP.RoomDeviceConnectionStatusChanged += PPCIP_RoomDeviceConnectionStatusChanged;
			PPCIP.RoomDeviceInfoChanged += PPCIP_RoomDeviceInfoChanged;
		}
		/// <summary>
		/// A room control timeout marks the connection Disconnected whatever the current mode is,
		/// unlike the PPCIP timeout below.
		/// </summary>
		void RoomControl_RoomDeviceConnectTimerout(object sender, EventArgs e)
		{
			_lastConnectionStatus = _connectionStatus;
			_connectionStatus = RoomDeviceConnectionStatus.Disconnected;

			if(_roomDeviceConnectTimeoutEventHandler != null)
				_roomDeviceConnectTimeoutEventHandler.Invoke(sender,e);
		}

		/// <summary>
		/// Only in PPCIP mode does a PPCIP timeout count as the main connection failing; in any
		/// other mode it is reported on the separate PPCIPInRoomControlConnectTimeout event and the
		/// status is left alone.
		/// </summary>
		void PPCIP_RoomDeviceConnectTimerout(object sender, EventArgs e)
		{
			if (this.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
			{
				_lastConnectionStatus = _connectionStatus;
				_connectionStatus = RoomDeviceConnectionStatus.Disconnected;

				if(_roomDeviceConnectTimeoutEventHandler != null)
					_roomDeviceConnectTimeoutEventHandler.Invoke(sender,e);
			}
			else
			{
				if(_ppcipInRoomControlConnectTimeoutEventHandler != null)
					_ppcipInRoomControlConnectTimeoutEventHandler.Invoke(sender,e);
			}
			
		}

		/// <summary>
		/// Stores the call status and re-raises it with this manager as sender; only room control
		/// reports call status.
		/// </summary>
		void RoomControl_RoomDeviceCallStatusChanged (object sender, RoomDeviceCallStatusChangedEventArgs e)
		{
			_callStatus = e.Status;

			if(_RoomDeviceCallStatusChangedEventHandler != null)
				_RoomDeviceCallStatusChangedEventHandler.Invoke(this,e);
		}

		/// <summary>
		/// Room control asks the desktop to drive content, and each request type is mapped onto the
		/// matching PPCIP call. Unknown types are ignored.
		/// </summary>
		private void RoomControl_RoomDeviceContentRequestChanged(object sender, RoomDeviceContentRequestChangedEventArgs e)
		{
			if (e.RequestType == RoomDeviceContentRequestType.Connect)
			{
				// Uses the credentials saved by Connect or Authenticate, so a PPCIP password
				// supplied through Authenticate replaces the one given to Connect.
				PPCIP.Connect(CurrentConnectItem.Username, CurrentConnectItem.PPCIPPassword, CurrentConnectItem.IP);
			}
			else if(e.RequestType == RoomDeviceContentRequestType.Play)
			{
				// Reads ContentItem from the event, so a Play request is expected to carry one.
				PPCIP.StartPlayingContent(e.ContentItem.ContentHwnd, e.ContentItem.ContentType);
			}
			else if(e.RequestType == RoomDeviceContentRequestType.StopPlay)
			{
				PPCIP.StopPlayingContent();
			}
			else if(e.RequestType == RoomDeviceContentRequestType.Disconnect)
			{
				PPCIP.Disconnect();
			}
			else
			{
				
			}
		}

		/// <summary>
		/// Caches the playback state so PlayContentStatus can report it, then forwards the event.
		/// </summary>
		void PPCIP_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
		{
			_playContentStatus = e.PlayContentStatus;

			if(_playContentStatusChangedEventHandler != null)
				_playContentStatusChangedEventHandler.Invoke(this,e);
		}

		/// <summary>
		/// When the authentication change belongs to the active mode, or no mode is set, the
		/// connection is forced to Disconnected and a status-changed event is built for it.
		/// RoomDeviceDisconnected is not raised here. The authentication event itself is forwarded
		/// in every case.
		/// </summary>
		void RoomControl_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
		{
			if(CurrentSmartPairingMode == e.SmartPairingMode || CurrentSmartPairingMode == SmartPairingMode.None)
			{
				_lastConnectionStatus = _connectionStatus;
				_connectionStatus = RoomDeviceConnectionStatus.Disconnected;
				if(_roomDeviceConnectionStatusChangedEventHandler != null)
				{
					var args = new RoomDeviceConnectionStatusChangedEventArgs(){SmartPairingMode = e.SmartPairingMode, Status = _connectionStatus};
					_roomDeviceConnectionStatusChangedEventHandler.Invoke(this, args);
				}
					
			}			
			if(_roomDeviceConnectionAuthenticationChangedEventHandler != null)
				_roomDeviceConnectionAuthenticationChangedEventHandler.Invoke(this, e);

		}

		/// <summary>
		/// PPCIP info changes are forwarded untouched; only the room control handler reads the
		/// auto-answer flag out of them.
		/// </summary>
		void PPCIP_RoomDeviceInfoChanged(object sender, RoomDeviceInfoChangedEventArgs e)
		{
			if(_roomDeviceInfoChangedEventHandler != null)
				_roomDeviceInfoChangedEventHandler.Invoke(this, e);

		}

		/// <summary>
		/// For the active mode, or when no mode is set, the status is recorded and announced.
		/// Otherwise the status is only reported on the PPCIP-in-room-control events. Example: mode
		/// is RoomControl and PPCIP reports Connected, so PPCIPConnectedInRoomControl fires and
		/// ConnectionStatus stays as it was.
		/// </summary>
		void PPCIP_RoomDeviceConnectionStatusChanged(object sender, RoomDeviceConnectionStatusChangedEventArgs e)
		{
			if (CurrentSmartPairingMode == e.SmartPairingMode || CurrentSmartPairingMode == SmartPairingMode.None)
			{
				_lastConnectionStatus = _connectionStatus;
				_connectionStatus = e.Status;
				if(_roomDeviceConnectionStatusChangedEventHandler != null)
					_roomDeviceConnectionStatusChangedEventHandler.Invoke(this, e);	

				// The generic status event fires first and the state-specific event second; states
				// other than these three raise only the generic one.
				if(_connectionStatus == RoomDeviceConnectionStatus.Connecting)
				{
					if(_roomDeviceConnectingEventHandler != null)
						_roomDeviceConnectingEventHandler.Invoke(this, null);
				}
				else if(_connectionStatus == RoomDeviceConnectionStatus.Connected)
				{
					if(_roomDeviceConnectedEventHandler != null)
						_roomDeviceConnectedEventHandler.Invoke(this, null);
				}
				else if(_connectionStatus == RoomDeviceConnectionStatus.Disconnected)
				{
					if(_roomDeviceDisconnectedEventHandler != null)
						_roomDeviceDisconnectedEventHandler.Invoke(this, null);
				}
			}
			else
			{
				if (e.Status == RoomDeviceConnectionStatus.Connecting)
				{
					if (_ppcipConnectingInRoomControlEventHandler != null)
						_ppcipConnectingInRoomControlEventHandler.Invoke(this, null);
				}
				else if (e.Status == RoomDeviceConnectionStatus.Connected)
				{
					if (_ppcipConnectedInRoomControlEventHandler != null)
						_ppcipConnectedInRoomControlEventHandler.Invoke(this, null);
				}
				else if (e.Status == RoomDeviceConnectionStatus.Disconnected)
				{
					if (_ppcipDisconnectedInRoomControlEventHandler != null)
						_ppcipDisconnectedInRoomControlEventHandler.Invoke(this, null);
				}
			}
		}

		/// <summary>
		/// Mirrors the room control authentication handler: a change for the active mode, or with
		/// no mode set, forces Disconnected and synthesizes a status event, and the authentication
		/// event is always forwarded.
		/// </summary>
		void PPCIP_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
		{
			if(CurrentSmartPairingMode == e.SmartPairingMode || CurrentSmartPairingMode == SmartPairingMode.None)
			{
				_lastConnectionStatus = _connectionStatus;
				_connectionStatus = RoomDeviceConnectionStatus.Disconnected;
				if(_roomDeviceConnectionStatusChangedEventHandler != null)
				{
					var args = new RoomDeviceConnectionStatusChangedEventArgs(){SmartPairingMode = e.SmartPairingMode, Status = _connectionStatus};
					_roomDeviceConnectionStatusChangedEventHandler.Invoke(this, args);
				}
					
			}			
			if(_roomDeviceConnectionAuthenticationChangedEventHandler != null)
				_roomDeviceConnectionAuthenticationChangedEventHandler.Invoke(this, e);
		}

		void RoomControl_RoomDeviceInfoChanged(object sender, RoomDeviceInfoChangedEventArgs e)
		{
			// Keeps IsAutoAnswerEnabled in step with what the room device reports, before
			// subscribers see the change.
			if (e.Type == RoomDeviceInfoType.AutoAnswer)
			{
				IsAutoAnswerEnabled = e.BoolValue;
			}

			if(_roomDeviceInfoChangedEventHandler != null)
				_roomDeviceInfoChangedEventHandler.Invoke(this, e);
		}

		/// <summary>
		/// Unlike the PPCIP handler, status changes from a mode other than the active one are
		/// dropped completely here.
		/// </summary>
		void RoomControl_RoomDeviceConnectionStatusChanged(object sender, RoomDeviceConnectionStatusChangedEventArgs e)
		{
			if(CurrentSmartPairingMode == e.SmartPairingMode || CurrentSmartPairingMode == SmartPairingMode.None)
			{
				_lastConnectionStatus = _connectionStatus;
				_connectionStatus = e.Status;
				if(_roomDeviceConnectionStatusChangedEventHandler != null)
					_roomDeviceConnectionStatusChangedEventHandler.Invoke(this, e);		

				if(_connectionStatus == RoomDeviceConnectionStatus.Connecting)
				{
					if(_roomDeviceConnectingEventHandler != null)
						_roomDeviceConnectingEventHandler.Invoke(this, null);
				}
				else if(_connectionStatus == RoomDeviceConnectionStatus.Connected)
				{
					if(_roomDeviceConnectedEventHandler != null)
						_roomDeviceConnectedEventHandler.Invoke(this, null);
				}
				else if(_connectionStatus == RoomDeviceConnectionStatus.Disconnected)
				{
					if(_roomDeviceDisconnectedEventHandler != null)
						_roomDeviceDisconnectedEventHandler.Invoke(this, null);
				}
			}
		}

		/// <summary>
		/// The list is rebuilt from scratch on each update. A null array leaves it empty, and
		/// subscribers are notified either way with the original arguments.
		/// </summary>
		void SmartPairing_RoomDeviceArrayUpdateReceived(object sender, RoomDeviceArrayUpdateEventArgs e)
		{
			SmartPairings.Clear();

			RoomDevice[] rdList = e.m_value;
			if(rdList != null)
			{
				foreach (RoomDevice pRoomDevice in rdList)
				{
					SmartPairingItem item = new SmartPairingItem();
					item.Name = pRoomDevice.name;
					item.Address = pRoomDevice.ip;
					// Integer division maps SNR into bands of 34: for example snr 20 gives 20/34 =
					// 0, plus 1 = 1, and snr 50 gives 1 + 1 = 2.
					item.Signal = pRoomDevice.snr / 34 + 1;     // The value of the signal is from 1 to 3
					SmartPairings.Add(item);
				}
			}
			if (_roomDeviceArrayUpdatedEventHandler != null)
				_roomDeviceArrayUpdatedEventHandler.Invoke(this, e);
		}

		#endregion
		#endregion

		#region ISmartPairingManager

		public void StartDiscoveringDevices()
		{
			// Rooms are looked for only while pairing and its auto-detect are on in the settings.
			if (!ViewUtils.IsPreferenceTrue(PreferenceKey.ENABLE_PPCIP) || !ViewUtils.IsPreferenceTrue(PreferenceKey.ENABLE_PPCIP_AUTO_DETECT))
			{
				return;
			}
			// The flag is set only after discovery was actually started; if either preference is
			// off, the flag keeps its previous value.
			RoomControl.StartDiscoveringDevices();
			_isDiscoveringDevices = true;
		}

		/** 
		 *@internal
		 *@brief Stop discovering devices
		 *
		 */
		public void StopDiscoveringDevices()
		{
			// Stops and clears the flag unconditionally, even if discovery was never started.
			RoomControl.StopDiscoveringDevices();
			_isDiscoveringDevices = false;
		}

		/** 
		 *@internal
		 *@brief Connect to a device
		 *
		 */
		public void Connect(string username, string password, string ip)
		{
			// The same password is stored for both paths, because the room control path may later
			// ask PPCIP to connect using these stored values. With mode None, only the values are
			// stored and no connection is attempted.
			CurrentConnectItem.Username = username;
			CurrentConnectItem.PPCIPPassword = password;
			CurrentConnectItem.RoomControlPassword = password;
			CurrentConnectItem.IP = ip;
			if (CurrentSmartPairingMode == SmartPairingMode.PPCIP)
			{
				PPCIP.Connect(username, password, ip);
			}
			else if (CurrentSmartPairingMode == SmartPairingMode.RoomControl)
			{
				RoomControl.Connect(username,password,ip);
			}
			else
			{
			}
			
		}

		/**
		 *@internal
		 *@brief Authenticate
		 *
		 */
		public void Authenticate(string password, SmartPairingMode mode)
		{
			// The path is chosen by the mode argument, not by CurrentSmartPairingMode, and only
			// that path's stored password is replaced.
			if (mode == SmartPairingMode.PPCIP)
			{
				this.CurrentConnectItem.PPCIPPassword = password;
				this.PPCIP.Authenticate(password);
			}
			else if (mode == SmartPairingMode.RoomControl)
			{
				this.CurrentConnectItem.RoomControlPassword = password;
				this.RoomControl.Authenticate(password);
			}
			else
			{
			}
			
		}

		/** 
		 *@internal
		 *@brief Disconnect with a device
		 *
		 */
		public void Disconnect()
		{
			// Only the manager for the active mode is told to disconnect, but the stored
			// credentials are cleared in every mode, including None.
			if (CurrentSmartPairingMode == SmartPairingMode.PPCIP)
			{
				PPCIP.Disconnect();
			}
			else if (CurrentSmartPairingMode == SmartPairingMode.RoomControl)
			{
				RoomControl.Disconnect();
			}
			this.CurrentConnectItem.Clear();
		}


		/** 
		 * @internal
		 * @brief A room device room control connect timeout
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */
		public event EventHandler RoomDeviceConnectTimeout
		{
			// Explicit accessors let the handlers above test the backing delegate for null and
			// invoke it directly.
			add {_roomDeviceConnectTimeoutEventHandler += value;}
			remove {_roomDeviceConnectTimeoutEventHandler -= value;}
		}

		/// <summary>
		/// Fed only by PPCIP timeouts that arrive while the mode is not PPCIP.
		/// </summary>
		public event EventHandler PPCIPInRoomControlConnectTimeout
		{
			add { _ppcipInRoomControlConnectTimeoutEventHandler += value; }
			remove { _ppcipInRoomControlConnectTimeoutEventHandler -= value; }
		}


		/** 
		 * @internal
		 * @brief A room device is connecting.
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */
		public event EventHandler RoomDeviceConnecting
		{
			add {_roomDeviceConnectingEventHandler += value;}
			remove {_roomDeviceConnectingEventHandler -= value;}
		}
		/** 
		 * @internal
		 * @brief A room device is connected.
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */
		public event EventHandler RoomDeviceConnected
		{
			add {_roomDeviceConnectedEventHandler += value;}
			remove {_roomDeviceConnectedEventHandler -= value;}
		}
		/** 
		 * @internal
		 * @brief A room device is disconnected.
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */
		public event EventHandler RoomDeviceDisconnected
		{
			add {_roomDeviceDisconnectedEventHandler += value;}
			remove {_roomDeviceDisconnectedEventHandler -= value;}
		}

		/// <summary>
		/// These three events carry PPCIP status changes that arrive while another mode is active;
		/// they are raised with null event arguments.
		/// </summary>
		public event EventHandler PPCIPConnectingInRoomControl
		{
			add { _ppcipConnectingInRoomControlEventHandler += value; }
			remove { _ppcipConnectingInRoomControlEventHandler -= value; }
		}

		public event EventHandler PPCIPConnectedInRoomControl
		{
			add { _ppcipConnectedInRoomControlEventHandler += value; }
			remove { _ppcipConnectedInRoomControlEventHandler -= value; }
		}

		public event EventHandler PPCIPDisconnectedInRoomControl
		{
			add { _ppcipDisconnectedInRoomControlEventHandler += value; }
			remove { _ppcipDisconnectedInRoomControlEventHandler -= value; }
		}

		/** 
		 * @internal
		 * @brief An array of room device is updated.
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */
		public event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdated
		{
			// Raised after SmartPairings has been rebuilt, so subscribers can read the new list
			// straight away.
			add {_roomDeviceArrayUpdatedEventHandler += value;}
			remove {_roomDeviceArrayUpdatedEventHandler -= value;}
		}

		/** 
		 * @internal
		 * @brief A room device is authenticated.
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */ 
		public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged
		{
			add {_roomDeviceConnectionAuthenticationChangedEventHandler += value;}
			remove {_roomDeviceConnectionAuthenticationChangedEventHandler -= value;}
		}

		/** 
		 * @internal
		 * @brief A room device's info is changed.
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */ 
		public event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged
		{
			add {_roomDeviceInfoChangedEventHandler += value;}
			remove {_roomDeviceInfoChangedEventHandler -= value;}
		}

		/** 
		 * @internal
		 * @brief A room device connection status is changed
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */ 
		public event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged
		{
			add {_roomDeviceConnectionStatusChangedEventHandler += value;}
			// Also raised with synthesized arguments when an authentication change forces the
			// connection to Disconnected.
			remove {_roomDeviceConnectionStatusChangedEventHandler -= value;}

		}

		/** 
		 * @internal
		 * @brief A Content status is changed
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */ 
		public event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged
		{
			add {_playContentStatusChangedEventHandler += value;}
			remove {_playContentStatusChangedEventHandler -= value;}
		}

		/** 
		 * @internal
		 * @brief A room device call status is changed
		 * @ingroup callstatuslistener_eventhandler_accessors
		 */ 
		public event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged
		{
			add {_RoomDeviceCallStatusChangedEventHandler += value;}
			remove {_RoomDeviceCallStatusChangedEventHandler -= value;}
		}
		#endregion

		#region ISmartPairingManager Members

		public bool IsDiscoveringDevices
		{
			get
			{
				return _isDiscoveringDevices;
			}
			set
			{ 
				// The setters of these properties only store the value when it differs; none of
				// them raises an event.
				if(_isDiscoveringDevices != value)
				{
					_isDiscoveringDevices = value;
				}
			}
		}

		public SmartPairingMode CurrentSmartPairingMode
		{
			get
			{
				return _smartPairingMode;
			}
			set
			{
				// The active mode decides which path Connect and Disconnect use and which status
				// events are honoured; None accepts status events from both paths.
				if(_smartPairingMode != value)
				{
					_smartPairingMode = value;
				}
			}
		}

		public bool IsAutoAnswerEnabled
		{
			get
			{
				return _isAutoAnswerEnabled;
			}
			set
			{
				if(_isAutoAnswerEnabled != value)
				{
					_isAutoAnswerEnabled = value;
				}
			}
		}

		/// <summary>
		/// The getters of RoomControl and PPCIP read this only when they first create their
		/// managers, so assigning a new item afterwards does not reach them.
		/// </summary>
		public ConnectItem CurrentConnectItem
		{
			get
			{
				return _connectItem;
			}
			set
			{
				if(_connectItem != value)
				{
					_connectItem = value;
				}
			}
		}

		public RoomDeviceCallStatus CallStatus
		{
			get
			{
				return _callStatus;
			}
		}

		public RoomDeviceConnectionStatus ConnectionStatus
		{
			get
			{
				return _connectionStatus;
			}
		}

		/// <summary>
		/// Value of ConnectionStatus before the most recent change made by this manager's handlers.
		/// </summary>
		public RoomDeviceConnectionStatus LastConnectionStatus
		{
			get
			{
				return _lastConnectionStatus;
			}
		}

		public PlayContentStatus PlayContentStatus
		{
			get
			{
				return _playContentStatus;
			}
		}

		/// <summary>
		/// The device-list handler calls Clear and Add on whatever list is set here, so a
		/// replacement list must not be null.
		/// </summary>
		public List<SmartPairingItem> SmartPairings
		{
			get{ return _smartPairings; }
			set { _smartPairings = value; }
		}

		#endregion
	}
}
