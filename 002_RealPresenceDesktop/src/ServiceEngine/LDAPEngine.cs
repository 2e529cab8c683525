/*
 * Turns directory calls into request messages, sends each through the shared service engine's
 * SendMessageToCC, and reports only whether a reply of the expected response type came back. The
 * reply's contents are never read here. Each method builds one request, sends it and reduces the
 * outcome to a bool.
 */
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;
using System.Windows.Forms;


namespace RealPresenceDesktop.ServiceEngine
{
    class LDAPEngine : ILDAPEngine
    {
        /// <summary>
        /// Shared engine that carries every request; set once in the constructor.
        /// </summary>
        ServiceEngine _engine;

        #region constructors

        /// <summary>
        /// CC Engine specific constructor
        /// </summary>
        /// <param name="engine">the service engine</param>
        public LDAPEngine(ServiceEngine engine)
        {
            _engine = engine;
        }

        #endregion constructors

        #region ILDAPEngine Members

        public bool BindLDAPServer(LdapConfig config)
        {
            LDAPInitReq requestMessage = new LDAPInitReq();
            requestMessage.LdapConfig = config;
            // `as` gives null both when nothing comes back and when the reply is of another type,
            // so either case returns false.
            LDAPInitResp response = _engine.SendMessageToCC(requestMessage) as LDAPInitResp;

            return response == null ? false : true;
        }

        public bool AsyncSearch(string pattern, string queryId)
        {
            GetContactsReq requestMessage = new GetContactsReq();
            requestMessage.group = "";
            requestMessage.type = "NAME_FUZZY_HASDEVICE";
            // The raw pattern is passed through Base64Encoder.Encode, and queryId is the same id
            // string that CancelAsyncSearch later places in its cancel request.
            requestMessage.pattern = Base64Encoder.Encode(pattern);
            requestMessage.id = queryId;
            GetContactsResp response = _engine.SendMessageToCC(requestMessage) as GetContactsResp;
            
            return response == null ? false : true;
        }

        public bool AsyncSearchWithJID(string pattern)
        {
            GetContactsReq requestMessage = new GetContactsReq();
            requestMessage.group = "";
            requestMessage.type = "XMPP_JID";
            requestMessage.pattern = Base64Encoder.Encode(pattern);
            // A fixed id of "-1" is sent, so the caller has no id of its own to pass to
            // CancelAsyncSearch for this lookup.
            requestMessage.id = "-1";
            GetContactsResp response = _engine.SendMessageToCC(requestMessage) as GetContactsResp;

            return response == null ? false : true;
        }

        public bool AsyncSearchWithGroupID(string pattern)
        {
            GetGroupNamesReq requestMessage = new GetGroupNamesReq();
            // The parameter goes into groupID as given, without the Base64Encoder step the contact
            // searches apply.
            requestMessage.groupID = pattern;
            GetGroupNamesResp response = _engine.SendMessageToCC(requestMessage) as GetGroupNamesResp;

            return response == null ? false : true;
        }

        public bool CancelAsyncSearch(string queryId)
        {
            CancelGetContactsReq requestMessage = new CancelGetContactsReq();
            requestMessage.id = queryId;
            CancelGetContactsResp response = _engine.SendMessageToCC(requestMessage) as CancelGetContactsResp;

            return response == null ? false : true;
        }

        public bool UnbindLDAPServer()
        {
            // Unbinding sends a bare UninitializeReq with no fields set.
            UninitializeReq requestMessage = new UninitializeReq();
            UninitializeResp response = _engine.SendMessageToCC(requestMessage) as UninitializeResp;

            return response == null ? false : true;
        }

        #endregion
    }
}
