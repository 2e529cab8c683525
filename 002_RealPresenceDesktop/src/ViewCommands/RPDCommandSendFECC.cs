/*
 * Enables the FECC command only when a first call session exists, its media session has FECCFlag
 * set, and it is not audio-only, logging the flags at debug level on each check. Execute does
 * nothing, so only the enabled state carries meaning.
 */
using System;
using RealPresenceDesktop.Utilities;
using System.Windows.Input;

namespace RealPresenceDesktop.ViewCommands
{
    public class RPDCommandSendFECC : ICommand
    {
        public bool CanExecute(object parameter)
        {
            bool ret = ModuleContext.Instance.CallManager.callSessions.Count != 0 && ModuleContext.Instance.CallManager.callSessions[0].mediaSession.FECCFlag && !ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag;
            // Nothing is logged when there are no sessions, because the log reads callSessions[0].
            if (ret == false && ModuleContext.Instance.CallManager.callSessions.Count != 0)
            {
                LogManager.Debug("RPDCommandSendFECC::CanExecute DISABLE -- FECCFlag:{0}, AudioOnlylag:{1}", ModuleContext.Instance.CallManager.callSessions[0].mediaSession.FECCFlag.ToString(), ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag.ToString());
            }
            else if (ret == true)
            {
                LogManager.Debug("RPDCommandSendFECC::CanExecute ENABLE -- FECCFlag:{0}, AudioOnlylag:{1}", ModuleContext.Instance.CallManager.callSessions[0].mediaSession.FECCFlag.ToString(), ModuleContext.Instance.CallManager.callSessions[0].mediaSession.AudioOnlyFlag.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested makes WPF re-run CanExecute whenever it
        /// suggests a requery, so the command raises no change event of its own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
        }
    }
}
