/*
 * Wraps call-control set-up operations as XMLAPI requests. Each request is sent through the shared
 * ServiceEngine with SendMessageToCC, and the reply is cast to the matching response type. Because
 * the cast is explicit, a reply of any other type throws InvalidCastException instead of being
 * ignored. EngineStatus reads the engine's status directly.
 */
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    class CallControlManager : ICallControlManager
    {
        private ServiceEngine _engine;
        public CallControlManager(ServiceEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// The path is passed through unchanged, so any checking of it is left to the receiver.
        /// </summary>
        public void SetConfigFilePath(string path)
        {
            RealPresenceDesktop.XMLAPI.request.SetConfigFilePathReq req = new RealPresenceDesktop.XMLAPI.request.SetConfigFilePathReq();
            req.path = path;
            RealPresenceDesktop.XMLAPI.response.SetConfigFilePathResp resp = (RealPresenceDesktop.XMLAPI.response.SetConfigFilePathResp)_engine.SendMessageToCC(req);
        }
        /// <summary>
        /// Identical to InitStack_SIP except that regType is set to H323.
        /// </summary>
        public void InitStack_H323()
        {
            RealPresenceDesktop.XMLAPI.request.InitStackReq req = new RealPresenceDesktop.XMLAPI.request.InitStackReq();
            req.regType = RegType.H323;
            RealPresenceDesktop.XMLAPI.response.InitStackResp resp = (RealPresenceDesktop.XMLAPI.response.InitStackResp)_engine.SendMessageToCC(req);
        }
        /// <summary>
        /// Identical to InitStack_H323 except that regType is set to SIP.
        /// </summary>
        public void InitStack_SIP()
        {
            RealPresenceDesktop.XMLAPI.request.InitStackReq req = new RealPresenceDesktop.XMLAPI.request.InitStackReq();
            req.regType = RegType.SIP;
            RealPresenceDesktop.XMLAPI.response.InitStackResp resp = (RealPresenceDesktop.XMLAPI.response.InitStackResp)_engine.SendMessageToCC(req);
        }
        /// <summary>
        /// The request carries no fields; sending it is itself the notification.
        /// </summary>
        public void ConfigChanged()
        {
            RealPresenceDesktop.XMLAPI.request.ConfigChangedReq req = new RealPresenceDesktop.XMLAPI.request.ConfigChangedReq();
            RealPresenceDesktop.XMLAPI.response.ConfigChangedResp resp = (RealPresenceDesktop.XMLAPI.response.ConfigChangedResp)_engine.SendMessageToCC(req);
        }
        /// <summary>
        /// Read live from the engine on each access rather than cached.
        /// </summary>
        public ServiceEngineStatus EngineStatus
        {
            get { return _engine.Status; }
        }
    }
}
