/*
 * Turns call operations into XMLAPI requests and sends each one synchronously through the shared
 * ServiceEngine. Each reply is cast to its matching response type, and the ids it returns are
 * handed back to the caller. A call is identified by the callId from createCall, and each dialled
 * or answered party within it by a terminalId. Those ids must be passed back into the later
 * hang-up, accept and call-over requests.
 */
using System;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities; 

namespace RealPresenceDesktop.ServiceEngine
{
    class CallEngine : ICallEngine
    {
        private ServiceEngine _engine;
        public CallEngine(ServiceEngine engine)
        {
            _engine = engine;
        }
        
        /// <summary>
        /// The returned callId is the handle that dialTerminal, hangUpTerminal, acceptCall and
        /// callOver all expect.
        /// </summary>
        public string createCall()
        {
            CreateCallReq req = new CreateCallReq();
            CreateCallResp resp = (CreateCallResp)_engine.SendMessageToCC(req);
            LogManager.Debug("====== CreateCall return: CallId = " + resp.callId);
            
            return resp.callId;
        }

        /// <summary>
        /// Returns the terminalId from the reply, which hangUpTerminal later needs together with
        /// the same callId.
        /// </summary>
        public string dialTerminal(string callId, AddressType addresstype, string address, CallType calltype, int rate)
        {
            DialTerminalReq req = new DialTerminalReq();
            req.address = address;
            req.addressType = addresstype;
            req.callId = callId;
            req.callType = calltype;
            req.rate = rate;
            // The call mode follows only from rate. For example, rate 128 is above 64 and gives
            // h320, while rate 64 or anything lower gives h323.
            if(rate>64)
                req.callMode = RealPresenceDesktop.XMLAPI.schema.CallMode.h320;
            else
                req.callMode = RealPresenceDesktop.XMLAPI.schema.CallMode.h323;

            DialTerminalResp resp = (DialTerminalResp)_engine.SendMessageToCC(req);
            LogManager.Debug("====== DialTerminal return: CallId = " + resp.terminalId);

            return resp.terminalId;
        }

        /// <summary>
        /// Logging before and after the send means a send that never returns shows up as a start
        /// line with no matching end line.
        /// </summary>
        public void hangUpTerminal(string callId, string terminalId)
        {
            LogManager.Debug("hangUpTerminal send msg to callcontrol start");
            HangUpTerminalReq req = new HangUpTerminalReq();
            req.callId = callId;
            req.terminalId = terminalId;
            HangUpTerminalResp resp = (HangUpTerminalResp)_engine.SendMessageToCC(req);
            LogManager.Debug("hangUpTerminal send msg to callcontrol end");
        }

        public void callOver(string callId)
        {
            CallOverReq req = new CallOverReq();
            req.callId = callId;
            CallOverResp resp = (CallOverResp)_engine.SendMessageToCC(req);
        }        

        /// <summary>
        /// Unlike dialTerminal, answering always uses h320 whatever the rate. The AnswerParam
        /// fields are set to blank values and SutLiteEnable to false.
        /// </summary>
        public void acceptCall(string callId, string terminalId)
        {            
            AnswerTerminalReq req = new AnswerTerminalReq();
            req.callMode = RealPresenceDesktop.XMLAPI.schema.CallMode.h320;
            req.callId = callId;
            req.terminalId = terminalId;
            req.AnswerParam.authToken = "";
            req.AnswerParam.cryptoSuiteType = "";
            req.AnswerParam.SrtpKey = "";
            req.AnswerParam.SutLiteEnable = false;
           
            AnswerTerminalResp resp = (AnswerTerminalResp)_engine.SendMessageToCC(req);
        }

        public void declineCall(int callId)
        {
            throw new Exception("The method or operation is not implemented.");
        }       
      
    }
}
