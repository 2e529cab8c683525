/*
 * Shows or hides the local picture-in-picture view, enabled only while the first call session is
 * connected with a callRate above 64.
 */
using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewCommands
{
    public class RPDCommandShowPip : ICommand
    {
        public bool CanExecute(object parameter)
        {
            bool ret = ModuleContext.Instance.CallManager.callSessions.Count != 0 && ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.connected && ModuleContext.Instance.CallManager.callSessions[0].callRate > 64;
            return ret;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // The parameter must be a boxed bool meaning visible, and a null or non-bool value
            // throws. The media session gets the inverse because it takes a hide flag, and
            // callSessions[0] is read without a count check, relying on CanExecute.
            bool visible = (bool)parameter;
            ModuleContext.Instance.CallManager.callSessions[0].mediaSession.SetLocalViewHide(!visible);
            LogManager.Debug("RPDCommandShowPip::Execute - {0} the Local View", !visible ? "Hide" : "Show");
        }
    }
}
