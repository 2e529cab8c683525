/*
 * Starts two native components, CallControl and MediaProcessor, each on its own background thread,
 * then links this process to each over loopback sockets, offering synchronous requests and a
 * notification event. Start reads seven named ports into static fields that the static thread
 * entry points use. It launches CallControl, waits for its UI-facing port, and connects a
 * skeleton, whose notifications are forwarded, and a stub, which carries requests; it then repeats
 * these steps for MediaProcessor. Every assignment to Status raises StatusChanged. Stop shuts down
 * MediaProcessor before CallControl, and a network error outside Stopping sets Error and stops the
 * engine.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.request;

namespace RealPresenceDesktop.ServiceEngine
{
    internal class ServiceEngine
    {
        /// <summary>
        /// Raised with the original sender whenever either skeleton reports a notification; the
        /// stubs never feed it.
        /// </summary>
        public EventHandler<ServiceEngineNotificationEventArgs> NotificationReceived;
        public EventHandler<ServiceEngineStatusEventArgs> StatusChanged;

        /// <summary>
        /// Created during static initialization, so the constructor's initial Status assignment
        /// runs before anyone can subscribe and raises no event.
        /// </summary>
        private static ServiceEngine _instance = new ServiceEngine();
        public static ServiceEngine Instance
        {
            get { return _instance; }
        }

        private ServiceEngineStatus _status;
        public ServiceEngineStatus Status
        {
            get { return _status; }
            // Raises StatusChanged on every assignment, even when the value is unchanged, on
            // whichever thread made the assignment.
            private set
            {
                _status = value;
                if (StatusChanged != null)
                {
                    StatusChanged(this, new ServiceEngineStatusEventArgs(_status));
                }
            }
        }

        #region Media Processor and Call Control start functions and port settings

        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Arguments are positional, so the wrapper calls must pass the ports in exactly this
        /// order, followed by the product ID.
        /// </summary>
        [DllImport("MediaProcessor.dll", EntryPoint = "StartMediaProcessorWithPorts", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartMediaProcessorWithPorts(UInt32 portCC2MP, UInt32 portMP2CC, UInt32 portUI2MP, UInt32 portMP2UI, UInt32 portLog, UInt32 productID);

        [DllImport("CallControl.dll", EntryPoint = "StartCallControl", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartCallControl(UInt32 portCC2MP, UInt32 portMP2CC, UInt32 portUI2CC, UInt32 portCC2UI, UInt32 portLog);

        /// <summary>
        /// Static because the thread entry points StartCCWrapper and StartMPWrapper are static;
        /// Start fills these fields before either thread is created, so the threads read final
        /// values.
        /// </summary>
        private static UInt32 port_LoggingServer;
        private static UInt32 port_UiToMp;
        private static UInt32 port_MpToUi;
        private static UInt32 port_CallControlToMp;
        private static UInt32 port_MpToCallControl;
        private static UInt32 port_UiToCallControl;
        private static UInt32 port_CallControlToUi;

        #endregion

        public bool Start()
        {
            try
            {
                Status = ServiceEngineStatus.Initializing;
                // The event dispatcher is started before any connection exists; Stop is the
                // matching call that stops it.
                ServiceEngineEventDispatcher.Instance.Start();

                // Each name is resolved once here, but the connection and readiness calls below
                // look the same names up again.
                port_LoggingServer = (uint)NetworkUtil.GetPortNumber("LoggingServer");
                port_UiToMp = (uint)NetworkUtil.GetPortNumber("UiToMp");
                port_MpToUi = (uint)NetworkUtil.GetPortNumber("MpToUi");
                port_CallControlToMp = (uint)NetworkUtil.GetPortNumber("CallControlToMp");
                port_MpToCallControl = (uint)NetworkUtil.GetPortNumber("MpToCallControl");
                port_UiToCallControl = (uint)NetworkUtil.GetPortNumber("UiToCallControl");
                port_CallControlToUi = (uint)NetworkUtil.GetPortNumber("CallControlToUi");

                callControlThread = new Thread(StartCCWrapper);
                callControlThread.Name = "StartCallControl";
                // A background thread does not keep the process alive while the native start call
                // is still running.
                callControlThread.IsBackground = true;
                callControlThread.Start();
                // If the CallControlToUi port is not ready within the 15000 timeout argument, the
                // thrown exception goes to the catch below, which sets Error and runs Stop.
                if (!NetworkUtil.WaitServerPortReady(NetworkUtil.GetPortNumber("CallControlToUi"), 15000, true))
                {
                    throw new ServiceEngineException(ServiceErrorCode.ConnectionFailed, "Waiting for CallControl server port ready failed");
                }
                LogManager.Debug("CallControl is running ...");

                // The skeleton attaches to the port CallControl sends to the UI on, and the stub
                // to the port the UI sends requests on.
                _callControlSkeleton.ConnectToServer("127.0.0.1", NetworkUtil.GetPortNumber("CallControlToUi"));
                _callControlStub.ConnectToServer("127.0.0.1", NetworkUtil.GetPortNumber("UiToCallControl"));

                mediaProcessorThread = new Thread(StartMPWrapper);
                mediaProcessorThread.Name = "StartMediaProcessor";
                mediaProcessorThread.IsBackground = true;
                mediaProcessorThread.Start();
                // MediaProcessor is launched only after CallControl is connected, so a CallControl
                // failure leaves mediaProcessorThread null.
                if (!NetworkUtil.WaitServerPortReady(NetworkUtil.GetPortNumber("MpToUi"), 15000, true))
                {
                    throw new ServiceEngineException(ServiceErrorCode.ConnectionFailed, "Waiting for MediaProcessor server port ready failed");
                }
                LogManager.Debug("MediaProcessor is running ...");

                _mediaProcessorSkeleton.ConnectToServer("127.0.0.1", NetworkUtil.GetPortNumber("MpToUi"));
                _mediaProcessorStub.ConnectToServer("127.0.0.1", NetworkUtil.GetPortNumber("UiToMp"));
                
                // Ready is reached only after all four connections are made.
                Status = ServiceEngineStatus.Ready;
                return true;
            }
            catch (ServiceEngineException exp)
            {
                // Only ServiceEngineException is handled. Stop then moves Status through Stopping
                // to Stoped, so subscribers see Error, then Stopping, then Stoped, and the caller
                // gets false. Other exceptions propagate with Status still Initializing.
                Status = ServiceEngineStatus.Error;
                LogManager.Exception(exp);
                Stop();
                return false;
            }
        }

        /// <summary>
        /// Runs on callControlThread, logs each port to both logs, then makes the native call; the
        /// thread stays alive until that call returns, which StopCallControlService waits for.
        /// </summary>
        public static void StartCCWrapper()
        {
            LocalTXTLogUtil.OpenLogFile();//Create a log to track start of log for start CallControl in a separate thread
            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to callcontrol... port_CallControlToMp : {0}", port_CallControlToMp));
            LogManager.Debug("**--parameter to callcontrol... port_CallControlToMp : {0}", port_CallControlToMp);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to callcontrol... port_MpToCallControl : {0}", port_MpToCallControl));
            LogManager.Debug("**--parameter to callcontrol... port_MpToCallControl : {0}", port_MpToCallControl);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to callcontrol... port_UiToCallControl : {0}", port_UiToCallControl));
            LogManager.Debug("**--parameter to callcontrol... port_UiToCallControl : {0}", port_UiToCallControl);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to callcontrol... port_CallControlToUi : {0}", port_CallControlToUi));
            LogManager.Debug("**--parameter to callcontrol... port_CallControlToUi : {0}", port_CallControlToUi);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to callcontrol... port_LoggingServer : {0}", port_LoggingServer));
            LogManager.Debug("**--parameter to callcontrol... port_LoggingServer : {0}", port_LoggingServer);

            LocalTXTLogUtil.CloseLogFile();//Call before below on to avoid problems with opening the files

            // The five ports are passed positionally to match the StartCallControl import.
            StartCallControl(
                port_CallControlToMp,
                port_MpToCallControl,
                port_UiToCallControl,
                port_CallControlToUi,
                port_LoggingServer);
        }

        /// <summary>
        /// Runs on mediaProcessorThread in the same way as StartCCWrapper, with the UI ports of
        /// MediaProcessor in place of those of CallControl.
        /// </summary>
        public static void StartMPWrapper()
        {
            LocalTXTLogUtil.OpenLogFile();//Create a log to track start of log for start MP in a separate thread
            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to mp... port_CallControlToMp : {0}", port_CallControlToMp));
            LogManager.Debug("**--parameter to mp... port_CallControlToMp : {0}", port_CallControlToMp);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to mp... port_MpToCallControl : {0}", port_MpToCallControl));
            LogManager.Debug("**--parameter to mp... port_MpToCallControl : {0}", port_MpToCallControl);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to mp... port_UiToMp : {0}", port_UiToMp));
            LogManager.Debug("**--parameter to mp... port_UiToMp : {0}", port_UiToMp);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to mp... port_MpToUi : {0}", port_MpToUi));
            LogManager.Debug("**--parameter to mp... port_MpToUi : {0}", port_MpToUi);

            LocalTXTLogUtil.WriteLog(String.Format("**--parameter to mp... port_LoggingServer : {0}", port_LoggingServer));
            LogManager.Debug("**--parameter to mp... port_LoggingServer : {0}", port_LoggingServer);

            LocalTXTLogUtil.CloseLogFile();//Call before below on to avoid problems with opening the files

            // Other than the above ports, the media processor also receives a product ID as an argument
            StartMediaProcessorWithPorts(
                port_CallControlToMp,
                port_MpToCallControl,
                port_UiToMp,
                port_MpToUi,
                port_LoggingServer,
                256u);
        }

        /// <summary>
        /// Stopping is set first so that network errors raised while connections close are ignored
        /// by OnNetworkErrorReceived rather than starting a second Stop.
        /// </summary>
        public void Stop()
        {
            LogManager.Debug("Stoping Service Engine...");
            Status = ServiceEngineStatus.Stopping;

            LogManager.Debug("Stoping Media Processor...");
            StopMediaProcessorService();

            LogManager.Debug("Stoping Call Control...");
            StopCallControlService();

            // The event dispatcher is stopped only after both services have stopped.
            ServiceEngineEventDispatcher.Instance.Stop();
            Status = ServiceEngineStatus.Stoped;
        }

        /// <summary>
        /// Returns null when there is no stub or when sendReqSync returns nonzero. Otherwise it
        /// returns the response object created for this request, which the caller casts to the
        /// expected type.
        /// </summary>
        public object SendMessageToMP(object request)
        {
            if (_mediaProcessorStub == null)
            {
                return null;
            }

            // ExitMpReq is answered by RealPresenceDesktop.XMLAPI.response.ExitMpResp; a request
            // without such a response class throws.
            object response = XMLUtils.CreateResponseObjectFromRequest(request);

            // The response is passed by ref so the stub can fill in the object created above.
            if (_mediaProcessorStub.sendReqSync(request, ref response) != 0)
            {
                return null;
            }

            return response;
        }

        /// <summary>
        /// Same flow as SendMessageToMP, but sent over the CallControl stub.
        /// </summary>
        public object SendMessageToCC(object request)
        {
            if (_callControlStub == null)
            {
                return null;
            }

            // Same naming rule as for the media processor.
            object response = XMLUtils.CreateResponseObjectFromRequest(request);

            if (_callControlStub.sendReqSync(request, ref response) != 0)
            {
                return null;
            }

            return response;
        }

        private Thread mediaProcessorThread = null;
        private Thread callControlThread = null;

        /// <summary>
        /// Both skeletons get notification and network error handlers, while both stubs get only
        /// network error handlers.
        /// </summary>
        private ServiceEngine()
        {
            Status = ServiceEngineStatus.Stoped;

            _callControlSkeleton = Skeleton.CreateInstance("CallConrolSkeleton");
            _callControlSkeleton.NetworkErrorEventHandler += OnNetworkErrorReceived;
            _callControlSkeleton.NotificatonEventHandler += OnServiceNotificationReceived;

            _mediaProcessorSkeleton = Skeleton.CreateInstance("MediaProcessorSkeleton");
            _mediaProcessorSkeleton.NetworkErrorEventHandler += OnNetworkErrorReceived;
            _mediaProcessorSkeleton.NotificatonEventHandler += OnServiceNotificationReceived;

            _callControlStub = Stub.CreateInstance("CallControlStub");
            _callControlStub.NetworkErrorEventHandler += OnNetworkErrorReceived;

            _mediaProcessorStub = Stub.CreateInstance("MediaProcessorStub");
            _mediaProcessorStub.NetworkErrorEventHandler += OnNetworkErrorReceived;
        }

        private void OnServiceNotificationReceived(object sender, ServiceEngineNotificationEventArgs e)
        {
            if (NotificationReceived != null)
                NotificationReceived(sender, e);
        }

        private void OnNetworkErrorReceived(object sender, NetworkErrorEventArgs e)
        {
            // Ignored during shutdown. In any other state, including Ready or Initializing, the
            // error sets Error and runs the full Stop.
            if (Status == ServiceEngineStatus.Stopping)
            {
                return;
            }
            Status = ServiceEngineStatus.Error;
            Stop();
        }

        private Skeleton _callControlSkeleton;
        private Skeleton _mediaProcessorSkeleton;
        private Stub _callControlStub;
        private Stub _mediaProcessorStub;

        /// <summary>
        /// Asks CallControl to exit only if the stub is connected, then closes the stub and the
        /// skeleton whether or not an exit was requested.
        /// </summary>
        private void StopCallControlService()
        {
            LogManager.Debug("Waiting for Call Control thread stop ...");
            if (_callControlStub != null)
            {
                if (_callControlStub.IsConnected)
                {
                    ExitControlReq request = new ExitControlReq();
                    SendMessageToCC(request);
                    // Checks every 100 ms until the native StartCallControl call returns and
                    // callControlThread ends; the exit response itself is not checked.
                    while (callControlThread.IsAlive)
                    {
                        Thread.Sleep(100);
                    }
                }
                _callControlStub.Stop();
            }
            if (_callControlSkeleton != null)
            {
                _callControlSkeleton.Stop();
            }
            LogManager.Debug("Call Control Service Stopped");
        }

        private void StopMediaProcessorService()
        {
            LogManager.Debug("Waiting for Media Processor thread stop ...");
            // When Start failed before MediaProcessor was launched, this thread is null and only
            // the two log lines run.
            if (mediaProcessorThread != null)
            {
                if (_mediaProcessorStub != null)
                {
                    if (_mediaProcessorStub.IsConnected)
                    {
                        ExitMpReq request = new ExitMpReq();
                        SendMessageToMP(request);
                        // Waits in the same way for StartMediaProcessorWithPorts to return before
                        // closing the stub and the skeleton.
                        while (mediaProcessorThread.IsAlive)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    _mediaProcessorStub.Stop();
                }
                if (_mediaProcessorSkeleton != null)
                {
                    _mediaProcessorSkeleton.Stop();
                }
            }
            LogManager.Debug("Media Processor Service Stopped");
        }
    }
}
