/*
 * Mutes or unmutes the microphone of the first call session. The command is enabled only while
 * that session is connected, ringing or waiting to dial, and Execute passes the inverse of its
 * bool parameter to the media session's MuteCall.
 */
using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;
using System.Collections.ObjectModel;

namespace RealPresenceDesktop.ViewCommands {
    public class RPDCommandMicMute : ICommand {

        public bool CanExecute(object parameter) {

            ObservableCollection<ICallSession> callSessions = ModuleContext.Instance.CallManager.callSessions;
            // Only session 0 is considered; an empty list disables the command before any index is
            // read.
            bool canMute = (callSessions.Count != 0)
                && ((callSessions[0].callStatus == CallStatus.connected)
                    || (callSessions[0].callStatus == CallStatus.ringing)
                    || (callSessions[0].callStatus == CallStatus.dialPending));
            return canMute;
        }

        public void Execute(object parameter) {
            // The lock serializes Execute calls on the shared instance. The parameter must be a
            // bool or the cast throws, and true leads to MuteCall(false).
            lock (this) {
                bool muted = (bool)parameter;
                UrMutedNotifyWnd.Instance.UpdateUrMutedCheck();
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.MuteCall(!muted);
                LogManager.Debug("RPDCommandMute::Executed - MuteCall({0})", (!muted).ToString());
            }
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

    }

}
