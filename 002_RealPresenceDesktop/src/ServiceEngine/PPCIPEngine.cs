/*
 * Drives content sharing to a remote endpoint through two native libraries and chooses between
 * them for each connection. The single instance registers the same status and log callbacks with
 * both libraries, then starts the Oculus side. ConnectPPCIPEndpoint probes the endpoint IP and
 * records the choice in _isOculus. Share, stop and disconnect then follow that flag, so connect
 * must come first, or those calls go to PPCIPWin.dll. Native status changes are posted to the WPF
 * dispatcher before PPCIPStatusChanged is raised, and native log lines are routed to LogManager by
 * level.
 */
using System;
using RealPresenceDesktop.Utilities;
using System.Runtime.InteropServices;
using RealPresenceDesktop.XMLAPI.request;
using System.Windows.Threading;
using System.Windows;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ServiceEngine
{
    public class PPCIPEngine : IPPCIPEngine
    {
        public event EventHandler<PPCIPStatusChangedEventArgs> PPCIPStatusChanged;
        /// <summary>
        /// The delegates are kept in fields so the garbage collector cannot reclaim them while
        /// native code still holds the function pointers handed over in the constructor.
        /// </summary>
        PPCIPStatusChangeCallback ppcipStatusCallback;
        PPCIPLogCallback ppcipLogCallback;
        /// <summary>
        /// Created lazily by Instance(); the constructor is private, so Instance is the only way to
        /// obtain one.
        /// </summary>
        static PPCIPEngine _instance = null;

        #region PInvoke function

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PPCIPConnected(string userName, string password, string ip);

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PPCIPPlayContent(string id, ContentType type);

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PPCIPStopPlayContent();

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PPCIPDisconnected();

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PPCIPSetCallBack(PPCIPStatusChangeCallback callbacker);

        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PPCIPSetLogCallBack(PPCIPLogCallback callbacker);

        /// <summary>
        /// These Oculus entry points use DllImport's default calling convention, unlike the Cdecl
        /// imports above.
        /// </summary>
        [DllImport("oculus_content.dll")]
        private static extern int OCULUS_IsOculus(string ip);
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPStartup();
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPShutdown();
       
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPConnect(string userName, string password, string ip);
        /// <summary>
        /// Takes the content type as an int; ShareContentToEndpoint casts the enum before calling.
        /// </summary>
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPPlayContent(string id, int type);
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPStopPlayContent();
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPDisconnect();
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPSetCallBack(PPCIPStatusChangeCallback callbacker);
        [DllImport("oculus_content.dll")]
        private static extern void OCULUS_PPCIPSetLogCallBack(PPCIPLogCallback callbacker);

        #endregion
        
        public static PPCIPEngine Instance()
        {
            if (_instance == null)
            {
                _instance = new PPCIPEngine();
            }
            return _instance;
        } 

        /// <summary>
        /// Set on each connect and read by every later share, stop and disconnect call; it stays
        /// false until the first connect.
        /// </summary>
        private bool _isOculus = false;

        private PPCIPEngine()
        {
            ppcipStatusCallback = new PPCIPStatusChangeCallback(OnPPCIPStatusChanged);
            SetPPCIPStatusChangeCallBack(ppcipStatusCallback);

            ppcipLogCallback = new PPCIPLogCallback(OnPPCIPLogChanged);
            SetPPCIPLogCallback(ppcipLogCallback);

            OCULUS_PPCIPStartup();
        }

        /// <summary>
        /// Only the Oculus library is shut down; there is no shutdown import for PPCIPWin.dll.
        /// </summary>
        public void shutdown()
        {
            OCULUS_PPCIPShutdown();
        }

        /// <summary>
        /// PPCIP Connect to the device.
        /// </summary>
        public void ConnectPPCIPEndpoint(string userName, string password, string endpointIp)
        {
            // IsOculus is queried again on every connect, so reconnecting to a different IP can
            // switch libraries.
            _isOculus = IsOculus(endpointIp);
            if (_isOculus)
                OCULUS_PPCIPConnect(userName, password, endpointIp);
            else
                PPCIPConnected(userName, password, endpointIp);
        }

        /// <summary>
        /// Tell the endpoint begin share content.
        /// </summary>
        public void ShareContentToEndpoint(string contentHwnd, ContentType type)
        {
            if (_isOculus)
                OCULUS_PPCIPPlayContent(contentHwnd, (int)type);
            else
                PPCIPPlayContent(contentHwnd, type);
        }

        /// <summary>
        /// Tell the endpoint stop share content.
        /// </summary>
        public void StopShareContent()
        {
            if (_isOculus)
                OCULUS_PPCIPStopPlayContent();
            else
                PPCIPStopPlayContent();
        }

        /// <summary>
        /// Disconnect the endpoint
        /// </summary>
        public void DisconnectPPCIPEndpoint()
        {
            if (_isOculus)
                OCULUS_PPCIPDisconnect();
            else
                PPCIPDisconnected();
        }

        /// <summary>
        /// Set up PPcIP status change notify callback.
        /// </summary>
        private void SetPPCIPStatusChangeCallBack(PPCIPStatusChangeCallback callback)
        {
            // Both libraries get the same delegate, so status from either side arrives at
            // OnPPCIPStatusChanged.
            PPCIPSetCallBack(callback);
            OCULUS_PPCIPSetCallBack(callback);
        }


        /// <summary>
        /// On PPCIP status changed callback.
        /// </summary>
        private void OnPPCIPStatusChanged(PPCIPStatus status, PPCIPError reason)
        {
            // This runs on whatever thread the native library calls from. BeginInvoke queues the
            // event onto the application's UI dispatcher and returns without waiting, so handlers
            // run later on that thread.
            if (PPCIPStatusChanged != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    (Action)(() => { PPCIPStatusChanged(this, new PPCIPStatusChangedEventArgs(status,reason)); }));
            }
        }


        /// <summary>
        /// Set up PPCIP log notify callback.
        /// </summary>
        private void SetPPCIPLogCallback(PPCIPLogCallback callback)
        {
            PPCIPSetLogCallBack(callback);
            OCULUS_PPCIPSetLogCallBack(callback);
        }


        /// <summary>
        /// On PPCIP log message callback.
        /// </summary>
        private void OnPPCIPLogChanged(int logLevel, string message)
        {
            LogManager.Debug("PPCIP set log");
            // Levels 0 to 3 map to Debug, Info, Warn and Error; for example, level 2 logs through
            // Warn.
            switch (logLevel)
            {
                case 0:
                    LogManager.Debug(message);
                    break;
                case 1:
                    LogManager.Info(message);
                    break;
                case 2:
                    LogManager.Warn(message);
                    break;
                case 3:
                    LogManager.Error(message);
                    break;

                // Any other level, such as 7 or -1, falls back to Info.
                default:
                    LogManager.Info(message);
                    break;
            }

        }

        public bool IsOculus(string ip)
        {
            // Only a native result of exactly 1 counts as Oculus; 0 or any other value selects
            // PPCIPWin.dll.
            bool res = OCULUS_IsOculus(ip) == 1;
            return res;
        }

    }
}
