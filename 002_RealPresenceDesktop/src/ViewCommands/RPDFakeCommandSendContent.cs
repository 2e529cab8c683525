/*
 * Provides a command that, while the first call is connected and its content status is defined,
 * calls SendContent with false when the media session reports IsSendingContent. Otherwise Execute
 * does nothing. CanExecute logs the call and content status each time it disables the command
 * while a session exists.
 */
using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewCommands
{
    public class RPDFakeCommandSendContent : ICommand
    {
        public bool CanExecute(object parameter)
        {
            // Requires a connected first session whose content status is not CONTENT_STATUS_UNDEFINED.
            bool ret = ModuleContext.Instance.CallManager.callSessions.Count != 0 && ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.connected && ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus != XMLAPI.schema.ContentStatus.CONTENT_STATUS_UNDEFINED;
            if (ret == false && ModuleContext.Instance.CallManager.callSessions.Count != 0)
            {
                LogManager.Debug("RPDFakeCommandSendContent::CanExecute DISABLE -- callStatus:{0}, CurrentContentStatus:{1}", ModuleContext.Instance.CallManager.callSessions[0].callStatus.ToString(), ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus.ToString());
            }
            return ret;
        }
        
        /// <summary>
        /// Reads callSessions[0] without a count check, relying on CanExecute having passed.
        /// </summary>
        public void Execute(object parameter)
        {
            if (ModuleContext.Instance.CallManager.callSessions[0].mediaSession.IsSendingContent)
            {
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.SendContent(false, null, "");
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
