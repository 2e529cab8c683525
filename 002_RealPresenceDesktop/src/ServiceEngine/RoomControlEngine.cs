/*
 * Relays room-device discovery and commands to the service engine with SendMessageToCC and ignores
 * each reply. Also defines the event argument types that carry a device array or a type and value
 * pair.
 */
using System;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.response;

namespace RealPresenceDesktop.ServiceEngine
{
    public class RoomDeviceArrayUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the array reference given to the constructor; the field is public and writable.
        /// </summary>
        public RealPresenceDesktop.XMLAPI.schema.RoomDevice[] m_value;
        public RoomDeviceArrayUpdateEventArgs(RealPresenceDesktop.XMLAPI.schema.RoomDevice[] value)
        {
            m_value = value;
        }
    }

    public class RoomDeviceCommandReceivedEventArgs : EventArgs
    {
        public string m_type;
        public string m_value;

        public RoomDeviceCommandReceivedEventArgs(string type, string value)
        {
            m_type = type;
            m_value = value;
        }
    }

    class RoomControlEngine:IRoomControlEngine
    {
        ServiceEngine _engine;
        /// <summary>
        /// Instance keeps one object per process, and the engine passed on later calls is ignored
        /// once the first instance exists.
        /// </summary>
        static RoomControlEngine _instance;

        public static RoomControlEngine Instance(ServiceEngine engine)
        {
            if (_instance == null)
            {
                _instance = new RoomControlEngine(engine);
            }
            return _instance;
        }


        private RoomControlEngine(ServiceEngine engine)
        {
            _engine = engine;
        }

        #region IRoomControlEngine Members

        public void StartRoomDeviceDiscover()
        {
            RoomDeviceDiscoverReq req = new RoomDeviceDiscoverReq();
            // Start and stop use the same request type and differ only in this value string.
            req.value = "start";
            _engine.SendMessageToCC(req);
        }

        public void StopRoomDeviceDiscover()
        {
            RoomDeviceDiscoverReq req = new RoomDeviceDiscoverReq();
            req.value = "stop";
            _engine.SendMessageToCC(req);
        }

        public void SendRoomDeviceCommand(string type, string value)
        {
            RoomDeviceCommandReq req = new RoomDeviceCommandReq();
            req.type = type;
            req.value = value;
            // Type and value are forwarded unchanged and unchecked, and the reply is dropped, so
            // failures are not reported to the caller.
            _engine.SendMessageToCC(req);
        }

        #endregion
    }
}
