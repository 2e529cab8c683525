using System;
using System.Windows.Controls;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// CCE engine: pairs with a room system and controls its meetings through the BYOD web page,
    /// which runs in the browser of the shared CCE web view (ViewUtils.WebViewPanel).
    /// RpwsInteractionCore talks to the page; this class loads the page and passes on the core's
    /// responses and the pair status changes of CCEStatusManager as NotificationReceived events,
    /// which the service engine's event dispatcher delivers on the UI thread.
    /// Commands return 1 when handed to the page and -1 when no pairing was ever started or the
    /// page could not be loaded. They are called on the UI thread, which owns the browser.
    /// </summary>
    public class CCEEngine : ICCEEngine
    {
        private static readonly CCEEngine _instance = new CCEEngine();

        /// <summary>
        /// Created by the first StartPair, when the web view exists, and kept for the process.
        /// </summary>
        private RpwsInteractionCore _rpwsCore;

        /// <summary>
        /// The web view's browser the core works over; set together with _rpwsCore.
        /// </summary>
        private WebBrowser _webBrowser;

        public event EventHandler<ServiceEngineNotificationEventArgs> NotificationReceived;

        private CCEEngine()
        {
            CCEStatusManager.Instance.PairStatusChanged += CCEStatusManager_PairStatusChanged;
        }

        public static CCEEngine Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Fixed by the connect answer of the last pairing; CLICK_TO_JOIN before any pairing.
        /// </summary>
        public JOIN_TYPE CurrentJoinType
        {
            get { return _rpwsCore != null ? _rpwsCore.CurrentJoinType : JOIN_TYPE.CLICK_TO_JOIN; }
        }

        /// <summary>
        /// Loads the page at serverUrl in the web view with the core as its script callback
        /// (window.external). The page's init message then starts the pairing steps: version,
        /// services, login with userName and password (SSO when the password is empty), the room
        /// system at location roomID, connect. The core gives up after 30 s.
        /// </summary>
        public int StartPair(string serverUrl, string userName, string password, string roomID)
        {
            LogManager.DebugMethodEnter();
            int result = -1;

            try
            {
                if (_rpwsCore == null)
                {
                    _webBrowser = ViewUtils.WebViewPanel.rpwsWebBrowser;
                    _rpwsCore = new RpwsInteractionCore(_webBrowser);
                    _rpwsCore.CCEResponseReceived += RpwsCore_CCEResponseReceived;
                    _webBrowser.ObjectForScripting = _rpwsCore;
                }

                _rpwsCore.PrePair(userName, password, roomID);
                // PAIRING before the page loads, because the core answers the init message only
                // in that state.
                CCEStatusManager.Instance.PairStatus = CCE_PAIR_STATUS.PAIRING;

                LogManager.Debug(String.Format("[RPWS] Load pairing page {0}", serverUrl));
                _webBrowser.Navigate(new Uri(serverUrl));
                result = 1;
            }
            catch (Exception e)
            {
                // For example an empty or malformed server URL: the pairing just started is
                // cancelled at once rather than left to the time-out.
                LogManager.Exception(e);
                if (_rpwsCore != null)
                {
                    _rpwsCore.CancelPairing();
                }
            }

            LogManager.DebugMethodExit();
            return result;
        }

        public int CancelPairing()
        {
            return Send(core => core.CancelPairing());
        }

        public int Unpair()
        {
            return Send(core => core.Unpair());
        }

        public int JoinMeeting(string meetingID, string meetingPin, string dialString)
        {
            return Send(core => core.JoinMeeting(meetingID, meetingPin, dialString));
        }

        public int MuteMicphone(bool isMude)
        {
            return Send(core => core.MuteAudio(isMude));
        }

        public int DoRecording(bool isRecording)
        {
            return Send(core => core.DoRecording(isRecording));
        }

        public int SetVolume(int volumeValue)
        {
            return Send(core => core.SetVolume(volumeValue));
        }

        public int HangUp()
        {
            return Send(core => core.HangUp());
        }

        public int Leave()
        {
            return Send(core => core.LeaveMeeting());
        }

        public int CancelJoining()
        {
            return Send(core => core.CancelJoining());
        }

        public bool IsInP2PCall()
        {
            return _rpwsCore != null && _rpwsCore.IsInP2PCall();
        }

        /// <summary>
        /// Hands a command to the core: -1 when no pairing was ever started, otherwise 1.
        /// </summary>
        private int Send(Action<RpwsInteractionCore> command)
        {
            if (_rpwsCore == null)
            {
                return -1;
            }
            command(_rpwsCore);
            return 1;
        }

        private void RpwsCore_CCEResponseReceived(object sender, CCEResponseReceivedEventArgs e)
        {
            RaiseNotification(e);
        }

        private void CCEStatusManager_PairStatusChanged(object sender, CCEPairStatusChangedEventArgs e)
        {
            RaiseNotification(e);
        }

        /// <summary>
        /// The dispatcher tells CCE events apart by the type of the carried args
        /// (CCEPairStatusChangedEventArgs, CCEResponseReceivedEventArgs).
        /// </summary>
        private void RaiseNotification(EventArgs args)
        {
            EventHandler<ServiceEngineNotificationEventArgs> handler = NotificationReceived;
            if (handler != null)
            {
                handler(this, new ServiceEngineNotificationEventArgs(args));
            }
        }
    }
}
