/*
 * Accepts a call that is ringing in. CanExecute and Execute both call FindIncomingCall over the
 * shared call-session list. Execute searches again because the session may have been answered or
 * ended since the button was enabled. FindIncomingCall is also how the hang-up command picks a
 * ringing call to decline. CanExecuteChanged forwards to CommandManager.RequerySuggested, so WPF
 * re-asks CanExecute on its own requery cycles rather than on each call-state change.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewCommands
{
    /// <summary>
    /// Answers the call session that is ringing in.
    /// </summary>
    public class RPDCommandAcceptIncomingCall : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return FindIncomingCall() != null;
        }

        public void Execute(object parameter)
        {
            ICallSession session = FindIncomingCall();
            if (session == null)
            {
                LogManager.Debug("RPDCommandAcceptIncomingCall::Execute - no incoming call to accept");
                return;
            }

            LogManager.Debug("RPDCommandAcceptIncomingCall::Execute - accept call {0}", session.callId);
            session.acceptCall();
        }

        /// <summary>
        /// The first session still in incomingCall, or null.
        /// </summary>
        internal static ICallSession FindIncomingCall()
        {
            ObservableCollection<ICallSession> callSessions = ModuleContext.Instance.CallManager.callSessions;
            // The search follows list order, so with two calls ringing the earlier one is answered
            // first.
            foreach (ICallSession session in callSessions)
            {
                if (session.callStatus == CallStatus.incomingCall)
                {
                    return session;
                }
            }
            return null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
