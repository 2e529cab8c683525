/*
 * Relays smart pairing state from the model layer to view-model code through one shared object. On
 * construction it takes the model's shared ISmartPairingManager and subscribes a private handler
 * to each of its fourteen events. Each handler re-raises the matching public event declared here,
 * but only when something has subscribed to it. View-model code therefore attaches to this object
 * instead of the model manager. The two timeout events pass on the model's sender and arguments
 * unchanged; every other event reports this object as sender, and the six plain EventHandler
 * connection-state events carry null arguments.
 */
using System;
using System.Windows;

using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    internal class SmartPairingUIManager : ISmartPairingUIManager
    {
        #region Singleton
        /// <summary>
        /// Holds the single instance; it stays null until the first SharedInstance call creates it.
        /// </summary>
        private static SmartPairingUIManager _sharedInstance = null;
        /// <summary>
        /// Creates the instance lazily, so the model manager's events are not relayed at all until
        /// something first calls this method, because subscription happens in the constructor.
        /// </summary>
        public static SmartPairingUIManager SharedInstance()
        {
            if (_sharedInstance == null)
            {
                _sharedInstance = new SmartPairingUIManager();
            }
            return _sharedInstance;
        }
        #endregion

        #region MyRegion
        /// <summary>
        /// Assigned in the constructor, and every subscribe and unsubscribe below goes through this
        /// field directly rather than through the property.
        /// </summary>
        private ISmartPairingManager _smartPairingManager = null;
        public ISmartPairingManager SmartPairingManager
        {
            // Because the constructor already assigns the field, this normally returns the same
            // manager whose events are being relayed; the null branch only fetches the model's
            // shared instance again.
            get
            {
                if (_smartPairingManager == null)
                {
                    _smartPairingManager = Model.SmartPairing.SmartPairingManager.SharedInstance();
                }
                return _smartPairingManager;
            }
        }

	    /// <summary>
	    /// The two timeout events are raised with the model manager as sender, while all events
	    /// from here down are raised with this object as sender.
	    /// </summary>
	    public event EventHandler RoomDeviceConnectTimeout;
	    public event EventHandler PPCIPInRoomControlConnectTimeout;
        public event EventHandler RoomDeviceConnecting;
        public event EventHandler RoomDeviceConnected;
        public event EventHandler RoomDeviceDisconnected;
        public event EventHandler PPCIPConnectingInRoomControl;
        public event EventHandler PPCIPConnectedInRoomControl;
        public event EventHandler PPCIPDisconnectedInRoomControl;
        public event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdated;
        public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
        public event EventHandler<RoomDeviceInfoChangedEventArgs> RoomDeviceInfoChanged;
        public event EventHandler<RoomDeviceCallStatusChangedEventArgs> RoomDeviceCallStatusChanged;
        public event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;
        public event EventHandler<PlayContentStatusChangedEventArgs> PlayContentStatusChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so only SharedInstance can build the object. The field must be assigned before
        /// registerEvents runs, since that method dereferences it for every subscription.
        /// </summary>
        private SmartPairingUIManager()
        {
            _smartPairingManager = Model.SmartPairing.SmartPairingManager.SharedInstance();
            registerEvents();
        }

        #endregion

        #region IEventHandler
        /// <summary>
        /// Mirrors registerEvents one for one; each removal must name the same handler method as
        /// its addition, or that handler would stay attached to the model manager.
        /// </summary>
        private void unregisterEvents()
        {
            _smartPairingManager.RoomDeviceConnectTimeout -= _smartPairingManager_RoomDeviceConnectTimeout;
            _smartPairingManager.PPCIPInRoomControlConnectTimeout -= _smartPairingManager_PPCIPInRoomControlConnectTimeout;
            _smartPairingManager.RoomDeviceConnecting -= SmartPairingManager_RoomDeviceConnecting;
            _smartPairingManager.RoomDeviceConnected -= SmartPairingManager_RoomDeviceConnected;
            _smartPairingManager.RoomDeviceDisconnected -= SmartPairingManager_RoomDeviceDisconnected;
            _smartPairingManager.PPCIPConnectingInRoomControl -= _smartPairingManager_PPCIPConnectingInRoomControl;
            _smartPairingManager.PPCIPConnectedInRoomControl -= _smartPairingManager_PPCIPConnectedInRoomControl;
            _smartPairingManager.PPCIPDisconnectedInRoomControl -= _smartPairingManager_PPCIPDisconnectedInRoomControl;

            _smartPairingManager.RoomDeviceArrayUpdated -= SmartPairing_RoomDeviceArrayUpdated;
            _smartPairingManager.RoomDeviceConnectionAuthenticationChanged -= SmartPairing_RoomDeviceConnectionAuthenticationChanged;
            _smartPairingManager.RoomDeviceConnectionStatusChanged -= SmartPairing_RoomDeviceConnectionStatusChanged;
            _smartPairingManager.RoomDeviceInfoChanged -= SmartPairing_RoomDeviceInfoChanged;
            _smartPairingManager.RoomDeviceCallStatusChanged -= SmartPairingManager_RoomDeviceCallStatusChanged;
            _smartPairingManager.PlayContentStatusChanged -= SmartPairingManager_PlayContentStatusChanged;
        }

        private void registerEvents()
        {
            // Removing the handlers first means a repeated registerEvents call leaves one copy of
            // each handler attached instead of two, so subscribers would not see each event twice.
            unregisterEvents();

            _smartPairingManager.RoomDeviceConnectTimeout += _smartPairingManager_RoomDeviceConnectTimeout;
            _smartPairingManager.PPCIPInRoomControlConnectTimeout += _smartPairingManager_PPCIPInRoomControlConnectTimeout;
            _smartPairingManager.RoomDeviceConnecting += SmartPairingManager_RoomDeviceConnecting;
            _smartPairingManager.RoomDeviceConnected += SmartPairingManager_RoomDeviceConnected;
            _smartPairingManager.RoomDeviceDisconnected += SmartPairingManager_RoomDeviceDisconnected;
            _smartPairingManager.PPCIPConnectingInRoomControl += _smartPairingManager_PPCIPConnectingInRoomControl;
            _smartPairingManager.PPCIPConnectedInRoomControl += _smartPairingManager_PPCIPConnectedInRoomControl;
            _smartPairingManager.PPCIPDisconnectedInRoomControl += _smartPairingManager_PPCIPDisconnectedInRoomControl;

            _smartPairingManager.RoomDeviceArrayUpdated += SmartPairing_RoomDeviceArrayUpdated;
            _smartPairingManager.RoomDeviceConnectionAuthenticationChanged += SmartPairing_RoomDeviceConnectionAuthenticationChanged;
            _smartPairingManager.RoomDeviceConnectionStatusChanged += SmartPairing_RoomDeviceConnectionStatusChanged;
            _smartPairingManager.RoomDeviceInfoChanged += SmartPairing_RoomDeviceInfoChanged;
            _smartPairingManager.RoomDeviceCallStatusChanged += SmartPairingManager_RoomDeviceCallStatusChanged;
            _smartPairingManager.PlayContentStatusChanged += SmartPairingManager_PlayContentStatusChanged;
        }

        #endregion

        #region ISmartPairingManager event proxies
        #region RoomDeviceConnecting
        /// <summary>
        /// Unlike the state proxies below, both timeout proxies forward the original sender and
        /// EventArgs, so subscribers see the model manager as the source.
        /// </summary>
        private void _smartPairingManager_PPCIPInRoomControlConnectTimeout(object sender, EventArgs e)
        {
            // An event with no subscribers is null, and invoking it would throw a
            // NullReferenceException; when nobody listens, the model event is simply dropped.
            if (PPCIPInRoomControlConnectTimeout != null)
            {
                PPCIPInRoomControlConnectTimeout(sender, e);
                return;
            }
        }

        private void _smartPairingManager_RoomDeviceConnectTimeout(object sender, EventArgs e)
		{
			if (RoomDeviceConnectTimeout != null)
			{
				RoomDeviceConnectTimeout(sender, e);
				return;
			}
		}

        /// <summary>
        /// The model's arguments are discarded: subscribers get this object as sender and a null
        /// EventArgs, so they must not dereference e.
        /// </summary>
        private void _smartPairingManager_PPCIPDisconnectedInRoomControl(object sender, EventArgs e)
        {
            if (PPCIPDisconnectedInRoomControl != null)
            {
                PPCIPDisconnectedInRoomControl(this, null);
                return;
            }
        }

        private void _smartPairingManager_PPCIPConnectedInRoomControl(object sender, EventArgs e)
        {
            if (PPCIPConnectedInRoomControl != null)
            {
                PPCIPConnectedInRoomControl(this, null);
                return;
            }
        }

        private void _smartPairingManager_PPCIPConnectingInRoomControl(object sender, EventArgs e)
        {
            if (PPCIPConnectingInRoomControl != null)
            {
                PPCIPConnectingInRoomControl(this, null);
                return;
            }
        }

        /// <summary>
        /// Same pattern for the room device connection states: sender becomes this object and e is
        /// null, even though the model supplied its own arguments.
        /// </summary>
        private void SmartPairingManager_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            if (RoomDeviceDisconnected != null)
            {
                RoomDeviceDisconnected(this, null);
                return;
            }
        }

        private void SmartPairingManager_RoomDeviceConnected(object sender, EventArgs e)
        {
            if (RoomDeviceConnected != null)
            {
                RoomDeviceConnected(this, null);
                return;
            }
        }

        private void SmartPairingManager_RoomDeviceConnecting(object sender, EventArgs e)
        {
            if (RoomDeviceConnecting != null)
            {
                RoomDeviceConnecting(this,null);
                return;
            }
        }

        /// <summary>
        /// Typed events keep the model's argument object as is and only replace the sender, so
        /// subscribers read the status from the same instance the model raised.
        /// </summary>
        private void SmartPairingManager_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
        {
            if (PlayContentStatusChanged != null)
            {
                PlayContentStatusChanged(this, e);
                return;
            }
        }
        /// <summary>
        /// The argument type is qualified with the model namespace, and the same object is passed
        /// straight to RoomDeviceInfoChanged subscribers.
        /// </summary>
        private void SmartPairing_RoomDeviceInfoChanged(object sender, Model.SmartPairing.RoomDeviceInfoChangedEventArgs e)
        {
            if (RoomDeviceInfoChanged != null)
            {
                RoomDeviceInfoChanged(this, e);
                return;
            }
        }

        /// <summary>
        /// Forwards the connection status change; subscribers that need the status must read it
        /// from e, because sender is this object rather than the model manager.
        /// </summary>
        private void SmartPairing_RoomDeviceConnectionStatusChanged(object sender, RoomDeviceConnectionStatusChangedEventArgs e)
        {
            if (RoomDeviceConnectionStatusChanged != null)
            {
                RoomDeviceConnectionStatusChanged(this, e);
                return;
            }
        }
        /// <summary>
        /// Forwards the authentication change with the model's arguments, which is how the UI
        /// learns the outcome of connecting to a room device.
        /// </summary>
        private void SmartPairing_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
        {
            if (RoomDeviceConnectionAuthenticationChanged != null)
            {
                RoomDeviceConnectionAuthenticationChanged(this, e);
                return;
            }
        }

        /// <summary>
        /// Forwards the updated room device list; the argument object reaches subscribers
        /// unchanged, so any list it carries is the one the model supplied.
        /// </summary>
        private void SmartPairing_RoomDeviceArrayUpdated(object sender, RoomDeviceArrayUpdateEventArgs e)
        {
            if (RoomDeviceArrayUpdated != null)
            {
                RoomDeviceArrayUpdated(this, e);
                return;
            }
        }

        /// <summary>
        /// Last of the typed proxies; like the others it returns without effect when
        /// RoomDeviceCallStatusChanged has no subscribers.
        /// </summary>
        private void SmartPairingManager_RoomDeviceCallStatusChanged(object sender, RoomDeviceCallStatusChangedEventArgs e)
        {
            if (RoomDeviceCallStatusChanged != null)
            {
                RoomDeviceCallStatusChanged(this, e);
                return;
            }
        }
        #endregion
        #endregion
    }
}
