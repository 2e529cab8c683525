/*
 * Listens for bandwidth-limitation events from the call control dispatcher and reacts only while a
 * tunneled call is active. When the limited mode is video, it builds a change-call-mode request
 * that switches the first call session to audio only, keeping the reported terminal id, and sends
 * it to call control.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ViewModel.CallStability
{
    /// <summary>
    /// BandwidthLimitation ViewModel class.
    /// </summary>
    public class BandwidthLimitationViewModel : ViewModelBase
    {
        public BandwidthLimitationViewModel()
        {
            // Each new instance attaches its own handler to the dispatcher from the factory, so
            // every live instance reacts to each event.
            ICallControlManagerEventDispatcher service = ServiceEngineFactory.Instance().GetCallControlManagerEventDispatcher();
            service.BandwidthLimitationReceived += CallServerEventDispatcher_BandwidthLimitationReceived;
        }
        #region Event Handlers for callServerEventDispatcher.
        /// <summary>
        /// Switches the current call to audio only when video bandwidth is limited.
        /// </summary>
        private void CallServerEventDispatcher_BandwidthLimitationReceived(object sender, BandwidthLimitationEventArgs args)
        {
            // A missing call command or a disabled tunnel ends handling before the event data is
            // read.
            if ((App.CallCommand == null) || (!App.CallCommand.TunnelEnable))
                return;
            string limitationMode = args.LimitationInfo.limitationMode;
            string terminalId = args.LimitationInfo.strTerminalId;
            // Only the exact string "video" triggers the switch, so any other mode, including
            // other casing, is ignored.
            if (limitationMode == "video")
            {
                var changeCallModeReq = new ChangeCallModeReq();
                changeCallModeReq.callMode = CallMode.audioOnly;
                changeCallModeReq.terminalId = terminalId;
                // This guard avoids indexing an empty session list; with several sessions, only
                // the first one's call id is used.
                if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
                {
                    changeCallModeReq.callId = ModuleContext.Instance.CallManager.callSessions[0].callId;
                    var rsp = ServiceEngine.ServiceEngine.Instance.SendMessageToCC(changeCallModeReq);
                }
            }
        }
        #endregion
    }
}
