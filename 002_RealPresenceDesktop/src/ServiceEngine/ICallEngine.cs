/*
 * Creates a call, dials terminals into it, hangs up or accepts terminals, ends calls and declines
 * calls; declineCall alone takes an int id, while the others use string ids.
 */
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    interface ICallEngine
    {
        string createCall();

        string dialTerminal(string callId, AddressType addresstype, string address, CallType calltype, int rate);

        void hangUpTerminal(string callId, string terminalId);

        void callOver(string callId);

        void acceptCall(string callId, string terminalId);

        void declineCall(int callId);
    }
}
