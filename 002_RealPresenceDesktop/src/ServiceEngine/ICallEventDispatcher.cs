/*
 * Publishes terminal status changes and incoming calls, plus one plain event that carries no
 * arguments.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    interface ICallEventDispatcher
    {
        event EventHandler<TerminalStatusChangedEventArgs> terminalStatusChanged;

        event EventHandler<IncomingCallEventArgs> incomingCallEvent;

        event EventHandler BadSpeakerNotifyRecieved; // 扬声器损坏通知
    }
}
