using System;
using System.Collections.ObjectModel;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.View.RPWS;

namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// Keeps the live call sessions and places outgoing calls.
    /// </summary>
    public interface ICallManager
    {
        ObservableCollection<ICallSession> callSessions { get; }

        /// <summary>
        /// Returns DialTerminalResult.OK as text when the call is placed, the failure text
        /// otherwise, or the address itself when the call goes to a paired room system.
        /// </summary>
        string dialTerminal(CallType callType, AddressType adressType, string address, string callerName, int rate);

        /// <summary>
        /// Whether the call being placed was started from the client's own dial bar; calls placed
        /// for the web client clear it.
        /// </summary>
        bool Callbar { get; set; }

        /// <summary>
        /// Places the call the web client asked for; returns what dialTerminal returned.
        /// </summary>
        string MakePolyRpwsCall(MakeCallCmdParameter param);

        /// <summary>
        /// Raised when a dial fails and the session is dropped so the call can be tried again.
        /// </summary>
        event EventHandler CallUnreached;
    }
}
