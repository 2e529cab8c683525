using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewCommands
{
    /// <summary>
    /// Ends a call: a call ringing in is declined, else the first call session, being dialed or
    /// in progress, is hung up; a connected web meeting call shows its own leave view first.
    /// </summary>
    public class RPDCommandHangUp : ICommand
    {
        public bool CanExecute(object parameter)
        {
            ObservableCollection<ICallSession> callSessions = ModuleContext.Instance.CallManager.callSessions;
            // Only states the session itself can end are accepted; a hangup already pending or a
            // closed call gives nothing to do.
            bool canHangUp = (callSessions.Count != 0)
                && ((callSessions[0].callStatus == CallStatus.connected)
                    || (callSessions[0].callStatus == CallStatus.incomingCall)
                    || (callSessions[0].callStatus == CallStatus.ringing)
                    || (callSessions[0].callStatus == CallStatus.dialPending));
            return canHangUp;
        }

        public void Execute(object parameter)
        {
            ObservableCollection<ICallSession> callSessions = ModuleContext.Instance.CallManager.callSessions;
            if (callSessions.Count == 0)
            {
                LogManager.Debug("RPDCommandHangUp::Execute - no call session");
                return;
            }

            // A call ringing in is the one declined, also while another call is in progress.
            ICallSession session = RPDCommandAcceptIncomingCall.FindIncomingCall() ?? callSessions[0];
            if (session.callStatus == CallStatus.incomingCall)
            {
                LogManager.Debug("RPDCommandHangUp::Execute - decline incoming call {0}", session.callId);
                session.declineCall();
            }
            else if (session.callStatus == CallStatus.connected && App.CallCommand != null)
            {
                // A web meeting is left from its own view, which tells the web client first.
                ViewUtils.WPFWindow().rpwsDisconnectingView.ShowForHangUp();
            }
            else
            {
                LogManager.Debug("RPDCommandHangUp::Execute - hang up call {0}, status {1}", session.callId, session.callStatus.ToString());
                session.hangUp();
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
