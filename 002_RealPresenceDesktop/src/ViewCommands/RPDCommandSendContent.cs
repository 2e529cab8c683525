/*
 * Starts or stops content sharing in the first call session. CanExecute requires a connected call
 * whose content status is known. Execute reads the current sharing state and the share target from
 * a dictionary parameter and hands them to the media session.
 */
using System;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using System.Collections.Generic;

namespace RealPresenceDesktop.ViewCommands {
    public class RPDCommandSendContent : ICommand {

        public bool CanExecute(object parameter) {
            // Sharing needs a connected first call whose content status is known; a
            // CONTENT_STATUS_UNDEFINED status keeps the command disabled.
            bool canSendContent = ModuleContext.Instance.CallManager.callSessions.Count != 0 &&
                                  ModuleContext.Instance.CallManager.callSessions[0].callStatus == CallStatus.connected &&
                                  ModuleContext.Instance.CallManager.callSessions[0].mediaSession.CurrentContentStatus != ContentStatus.CONTENT_STATUS_UNDEFINED;

            return canSendContent; 
        }

        public void Execute(object parameter) {
            // The parameter must be a Dictionary<string, object> holding all three keys with these
            // value types, or the cast or lookup throws before anything is sent.
            Dictionary<string, object> parmDictionary = (Dictionary<string, object>)parameter;
            bool bContentSend = (bool)parmDictionary["BCONTENTSEND"];
            string monitorname = (string)parmDictionary["MONITORNAME"];
            string applicationWindowIds = (string)parmDictionary["APPLICATIONWINDOWIDS"];

            IMediaSession ms = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
            // BCONTENTSEND is negated: false starts sharing from the named monitor or windows, and
            // true stops it, matching the log message below.
            ms.SendContent(!bContentSend, monitorname, applicationWindowIds);
            LogManager.Debug("RPDCommandSendContent::Execute - {0} content from {1}", (bContentSend == false) ? "start" : "stop", monitorname);
        }

        public event EventHandler CanExecuteChanged {
            // Requeried through WPF's CommandManager, like the other call commands.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

    }
}
