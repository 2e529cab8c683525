/*
 * Collects notifications and status changes that the service engine and the CCE engine raise on
 * their own threads, queues them, and re-raises each one as a typed event for the UI layer. The
 * constructor subscribes EnqueueEventArgs to all three sources, and Start launches the single
 * background thread that drains the queue. Each message goes to the UI thread through UIDispatcher
 * when it is set, or runs on the processor thread when it is not. Notification payloads are routed
 * by the exact runtime type of xmlEvent. MP2UI and CC2UI string payloads are parsed further by
 * handlers that the dispatcher subscribes to its own events.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;

namespace RealPresenceDesktop.ServiceEngine
{
    #region
    /// <summary>
    /// dispatcher of event from component(CI, CM, MP, CMA) of service engine to Storm framework, this can avoid calling UI thread-affinity method (like invoke) directly
    /// in component of service engine
    /// </summary>
    internal class ServiceEngineEventDispatcher : ICallEventDispatcher, ICallControlManagerEventDispatcher, IMediaEventDispatcher,
        ICMAProvisionEventDispatcher, ILDAPEventDispatcher, ILicenseEventDispatcher, IRoomControlEventDispatcher, ICalendarEngineEventDispatcher, ICCEEngineEventDispatcher
    {
        #region Event declare

        public event EventHandler<TerminalStatusChangedEventArgs> terminalStatusChanged;

        public event EventHandler<IncomingCallEventArgs> incomingCallEvent;

        public event EventHandler<CallServerRegisterStatusChangedEventArgs> CallServerRegisterStatusChanged;

        /// <summary>
        /// Raised with null EventArgs, so handlers learn only that the engine status changed, not
        /// its new value.
        /// </summary>
        public event EventHandler ServiceEngineStatusChanged;

        public event EventHandler<NicChangedEventArgs> NicChanged;
        public event EventHandler<ResolutionChangedEventArgs> ResolutionChanged;

        public event EventHandler<ContentStatusChangedEventArgs> ContentStatusChanged;

        /// <summary>
        /// Raised with a plain EventArgs instance; nothing from the request reaches the handlers.
        /// </summary>
        public event EventHandler AppContentFileClosed;

        public event EventHandler<VideoSourceChangedEventArgs> VideoInputChanged;

        public event EventHandler<AudioInputSourceChangedEventArgs> AudioInputChanged;

        public event EventHandler<AudioOutputSourceChangedEventArgs> AudioOutputChanged;

        public event EventHandler<MonitorInputsChangedEventArgs> MonitorInputsChanged;

        public event EventHandler<VideoRenderInfoChangedEventArgs> VideoRenderInfoChanged;

        public event EventHandler<FeccFlagChangedEventArgs> FeccFlagChanged;

        public event EventHandler<AudioOnlyChangedEventArgs> AudioOnlyChanged;

        public event EventHandler<SVCRefreshLayoutEventArgs> SVCRefreshLayoutEvent;

        public event EventHandler<SVCActivespeakerChangedEventArgs> SVCActivespeakerChanged;

        public event EventHandler<ChannelStatusChangedEventArgs> ChannelStatusChanged;

        public event EventHandler<SystemMuteStatusChangedEventArgs> SystemMutedStatusChanged;

        public event EventHandler<AECStatusChangedEventArgs> AECStatusChanged;

        public event EventHandler<ProvisionResultEventArgs> ProvisionResultEvent;

        public event EventHandler<SoftwareUpdateResponseEventArgs> SoftwareUpdateResponsReceived;

        public event EventHandler<LDAPSearchEventArgs> SearchResultReceived;

        public event EventHandler<LDAPGroupSearchEventArgs> GroupSearchResultReceived;

       public event EventHandler<LDAPNotifyEventArgs> LDAPNotifyReceived;

        public event EventHandler<TrialNotificationEventArgs> TrialNotificationEvent;

        public event EventHandler<ContentChangedEventArgs> ContentCoverChanged;

        public event EventHandler<RoomDeviceArrayUpdateEventArgs> RoomDeviceArrayUpdateReceived;

        public event EventHandler<RoomDeviceCommandReceivedEventArgs> RoomDeviceCommandReceived;

        /// <summary>
        /// The constructor subscribes OnMP2UIReceived here before any outside code can reach the
        /// instance, so that parser always runs first among this event's handlers.
        /// </summary>
        public event EventHandler<MP2UIEventArgs> MP2UIReceived;

        /// <summary>
        /// Raised only from OnMP2UIReceived when an MP2UI string starts with the muted prefix,
        /// never directly from a queued request.
        /// </summary>
        public event EventHandler<YouAreMutedChangedEventArgs> YouAreMutedNotifyRecieved;

        public event EventHandler BadSpeakerNotifyRecieved;

        /// <summary>
        /// OnCC2UIReceived is subscribed in the constructor, so raising this event also runs the
        /// CC2UI string parser.
        /// </summary>
        public event EventHandler<CC2UIEventArgs> CC2UIReceived;

        /// <summary>
        /// Raised from OnCC2UIReceived after it splits a ReLoginReq message into its address and
        /// DNS parts.
        /// </summary>
        public event EventHandler<ReLoginReqEventArgs> ReLoginReqReceived;

        /// <summary>
        /// Raised from OnCC2UIReceived for probe messages whose status text matches one of the
        /// known ProbeDomainStatus values.
        /// </summary>
        public event EventHandler<ProbeDomainEventArgs> ProbeDomainReceived;

        /// <summary>
        /// Raised from OnCC2UIReceived only for the two discovery status strings it recognises.
        /// </summary>
        public event EventHandler<AutoDiscoveryEventArgs> AutoDiscoveryReceived;

        public event EventHandler<CalendarInfoChangedEventArgs> CalendarInfoChanged;

        /// <summary>
        /// Handlers receive the CCE args object exactly as it came out of the queue, without a new
        /// wrapper.
        /// </summary>
        public event EventHandler<CCEPairStatusChangedEventArgs> CCEPairStatusChanged;

        public event EventHandler<CCEResponseReceivedEventArgs> CCEResponseReceived;

        /// <summary>
        /// Raised from OnMP2UIReceived with the caption text after every "[CC]" marker has been
        /// removed.
        /// </summary>
        public event EventHandler<CloseCaptionEventArgs> CloseCaptionReceived;

        public event EventHandler<BandwidthLimitationEventArgs> BandwidthLimitationReceived;

        #endregion
        #region Fields

        /// <summary>
        /// Cached engine singleton, read once in the constructor to subscribe to its notification
        /// and status events.
        /// </summary>
        private ServiceEngine _engine;

        /// <summary>
        /// Created eagerly when the type is first used, so ServiceEngine.Instance and
        /// CCEEngine.Instance must already be usable at that point.
        /// </summary>
        private static ServiceEngineEventDispatcher _instance = new ServiceEngineEventDispatcher();

        /// <summary>
        /// private queue to save notification events of service engine
        /// </summary>
        private ConcurrentQueue<ServiceEngineMessage> _messageQueue;

        /// <summary>
        /// we need this when need wait until one message added into queue
        /// </summary>
        private AutoResetEvent _messageReceivedEvent;

        /// <summary>
        /// thread to process service engine message
        /// </summary>
        private Thread _messageQueueProcessorThread;

        /// <summary>
        /// indicate whether message queue processor is stopped
        /// </summary>
        private bool _messageQueueProcessorStopped;

        /// <summary>
        /// Cached delegate handed to Dispatcher.BeginInvoke, which needs a Delegate plus an
        /// object[] of arguments instead of a method group.
        /// </summary>
        private NotificatonProcessorDelegate NotificatonProcess;

        /// <summary>
        /// Same role as NotificatonProcess, but for engine status messages.
        /// </summary>
        private ServiceEngineStatusProcessorDelegate ServiceEngineStatusProcess;

        #endregion

        #region Constructor
        /// <summary>
        /// The queue and wait handle are created before any subscription, because an engine may
        /// raise an event on another thread as soon as EnqueueEventArgs is attached.
        /// </summary>
        private ServiceEngineEventDispatcher()
        {
            _engine = ServiceEngine.Instance;

            this._messageQueue = new ConcurrentQueue<ServiceEngineMessage>();
            this._messageReceivedEvent = new AutoResetEvent(false);
            // The thread is only built here and is started by Start. A Thread can be started once,
            // so a second Start call throws ThreadStateException.
            this._messageQueueProcessorThread = new Thread(this.MessageQueueProcessor);
            // As a background thread it does not keep the process alive after the foreground
            // threads end.
            this._messageQueueProcessorThread.IsBackground = true;
            this._messageQueueProcessorThread.Name = "UIMessageQueueProcessor";

            // All three sources feed one queue, so messages are dispatched in the order they were
            // enqueued, whichever engine sent them.
            _engine.NotificationReceived += this.EnqueueEventArgs;
            _engine.StatusChanged += this.EnqueueEventArgs;
            CCEEngine.Instance.NotificationReceived += this.EnqueueEventArgs;
            NotificatonProcess = new NotificatonProcessorDelegate(NotificatonProcessor);
            ServiceEngineStatusProcess = new ServiceEngineStatusProcessorDelegate(ServiceEngineStatusProcessor);
            // These self-subscriptions let MP2UI and CC2UI payloads be parsed into more specific
            // events on the same thread that raises them.
            this.MP2UIReceived += OnMP2UIReceived;
            this.CC2UIReceived += this.OnCC2UIReceived;

        }
        #endregion

        #region Properties
        /// <summary>
        /// Read again for each message. When it is null, events are raised synchronously on the
        /// processor thread, so handlers must not touch UI objects then. When it is set, events are
        /// posted to that dispatcher and run there in posting order.
        /// </summary>
        public System.Windows.Threading.Dispatcher UIDispatcher
        {
            get;
            set;
        }
        public static ServiceEngineEventDispatcher Instance
        {
            get
            {
                return ServiceEngineEventDispatcher._instance;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Clears the stop flag, starts the processor thread, and polls IsAlive every 100 ms until
        /// the thread is running. It always returns true.
        /// </summary>
        public bool Start()
        {
            this._messageQueueProcessorStopped = false;
            this._messageQueueProcessorThread.Start();
            while (!this._messageQueueProcessorThread.IsAlive)
                Thread.Sleep(100);

            return true;
        }

        /// <summary>
        /// Only sets the flag. The processor thread keeps running and draining the queue. While the
        /// flag is set, notification messages are dequeued and dropped with a log line, but status
        /// messages are still dispatched.
        /// </summary>
        public void Stop()
        {
            this._messageQueueProcessorStopped = true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Shared handler for all three sources and may run on any thread. ConcurrentQueue allows
        /// concurrent enqueues. The event is set after the enqueue, so the woken processor finds
        /// the item.
        /// </summary>
        private void EnqueueEventArgs(object sender, EventArgs e)
        {
            LogManager.Debug("EnqueueEventArgs invoked");
            this._messageQueue.Enqueue(new ServiceEngineMessage(sender, e));
            this._messageReceivedEvent.Set();
        }

        /// <summary>
        /// Single consumer loop. An AutoResetEvent merges several Set calls into one wake-up, so
        /// each wake drains the whole queue, not one item. For example, three enqueues before a
        /// wake give one WaitOne return, and the inner loop dequeues all three.
        /// </summary>
        private void MessageQueueProcessor()
        {
            while (true)
            {
                // The 50 ms timeout just returns false and loops back. An item enqueued during a
                // drain leaves the event signalled, so the next wait returns at once.
                if (this._messageReceivedEvent.WaitOne(50))
                {
                    while (!this._messageQueue.IsEmpty)
                    {
                        ServiceEngineMessage message;

                        // This is the only consumer, so TryDequeue fails only if the queue was
                        // emptied between the IsEmpty check and this call.
                        if (this._messageQueue.TryDequeue(out message))
                        {
                            // The type check is exact, so subclasses do not match. A message of
                            // any type other than the two handled here is dequeued and discarded
                            // without a log.
                            if (message.Event.GetType() == typeof(ServiceEngineNotificationEventArgs))
                            {
                                if (!this._messageQueueProcessorStopped)
                                {

                                    if (this.UIDispatcher != null)
                                    {
                                        // BeginInvoke posts and returns at once. The loop does not
                                        // wait for handlers, and their exceptions surface on the
                                        // dispatcher thread, not here.
                                        this.UIDispatcher.BeginInvoke(this.NotificatonProcess, new object[] { message.Sender, message.Event });
                                    }
                                    else
                                    {
                                        // Runs the handlers on the processor thread, so the next
                                        // queued message waits until they all return.
                                        this.NotificatonProcessor(message.Sender, message.Event as ServiceEngineNotificationEventArgs);
                                        LogManager.Info("UIDispatcher is null in ServiceEngineEventDispatcher, trigger notify type event in dispatcher thread");
                                    }
                                }
                                else
                                {
                                    LogManager.Debug("_messageQueueProcessorStopped is true");
                                }
                            }
                            else if (message.Event.GetType() == typeof(ServiceEngineStatusEventArgs))
                            {
                                // Status messages are not gated by the stop flag, unlike
                                // notifications.
                                if (this.UIDispatcher != null)
                                {
                                    this.UIDispatcher.BeginInvoke(this.ServiceEngineStatusProcess, new object[] { message.Sender, message.Event });
                                }
                                else
                                {
                                    this.ServiceEngineStatusProcessor(message.Sender, message.Event as ServiceEngineStatusEventArgs);
                                    LogManager.Info("UIDispatcher is null in ServiceEngineEventDispatcher, trigger engine status type event in dispatcher thread");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The signature matches NotificatonProcessor, so BeginInvoke can bind the two-element
        /// argument array to it.
        /// </summary>
        private delegate void NotificatonProcessorDelegate(object sender, ServiceEngineNotificationEventArgs eventArgs);

        /// <summary>
        /// The signature matches ServiceEngineStatusProcessor for the same BeginInvoke binding.
        /// </summary>
        private delegate void ServiceEngineStatusProcessorDelegate(object sender, ServiceEngineStatusEventArgs eventArgs);

        /// <summary>
        /// Note: place below code in separate method, because I found that if some exception thrown, the service engine actually is still alive,
        /// for example access the UI control of client level in service engine level
        /// </summary>
        private void NotificatonProcessor(object sender, ServiceEngineNotificationEventArgs args)
        {
            ServiceEngineNotificationEventArgs eventArgs = args;

            // Each branch compares the exact runtime type of xmlEvent. The first match wins, and
            // an xmlEvent of any other type falls through without raising anything. Every branch
            // checks its event for null, so a request without subscribers is consumed silently.
            if (eventArgs.xmlEvent.GetType() == typeof(TerminalStatusChangedReq))
            {
                TerminalStatusChangedReq req = (TerminalStatusChangedReq)eventArgs.xmlEvent;

                if (this.terminalStatusChanged != null)
                {
                    this.terminalStatusChanged(this, new TerminalStatusChangedEventArgs(req));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(IncomingCallReq))
            {

                IncomingCallReq req = (IncomingCallReq)eventArgs.xmlEvent;

                if (this.incomingCallEvent != null)
                {
                    this.incomingCallEvent(this, new IncomingCallEventArgs(req));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(RegStateChangedReq))
            {
                RegStateChangedReq req = (RegStateChangedReq)eventArgs.xmlEvent;

                if (this.CallServerRegisterStatusChanged != null)
                {
                    this.CallServerRegisterStatusChanged(this, new CallServerRegisterStatusChangedEventArgs(req));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(ResolutionChangedReq))
            {
                // Using as here gives the same result as a cast, because the exact type has
                // already been checked.
                var req = eventArgs.xmlEvent as ResolutionChangedReq;

                if (this.ResolutionChanged != null)
                {
                    this.ResolutionChanged(this, new ResolutionChangedEventArgs(req));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SetContentStatusReq))
            {
                SetContentStatusReq req = (SetContentStatusReq)eventArgs.xmlEvent;

                if (this.ContentStatusChanged != null)
                {
                    this.ContentStatusChanged(this, new ContentStatusChangedEventArgs(req));
                }

            }
            else if (eventArgs.xmlEvent.GetType() == typeof(ProvisionResultReq))
            {
                ProvisionResultReq req = (ProvisionResultReq)eventArgs.xmlEvent;

                if (this.ProvisionResultEvent != null)
                {
                    if (req != null)
                        this.ProvisionResultEvent(this, new ProvisionResultEventArgs(req.ProvisionSetting));
                }

            }
            else if (eventArgs.xmlEvent.GetType() == typeof(ContactsResultNotifyReq))
            {
                var req = eventArgs.xmlEvent as ContactsResultNotifyReq;

                if (this.SearchResultReceived != null)
                {
                    this.SearchResultReceived(this, new LDAPSearchEventArgs(req));
                }

            }
            else if (eventArgs.xmlEvent.GetType() == typeof(GroupsResultNotifyReq))
            {
                var req = eventArgs.xmlEvent as GroupsResultNotifyReq;

                if (this.GroupSearchResultReceived != null)
                {
                    this.GroupSearchResultReceived(this, new LDAPGroupSearchEventArgs(req));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(DirectoryServiceNotifyReq))
            {
                var req = eventArgs.xmlEvent as DirectoryServiceNotifyReq;

                if (this.LDAPNotifyReceived != null)
                {
                    this.LDAPNotifyReceived(this, new LDAPNotifyEventArgs(req));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(VideoInputChangedReq))
            { 
                var req = eventArgs.xmlEvent as VideoInputChangedReq;
                if (VideoInputChanged != null)
                {
                    // Only the device object from the request is passed on, not the request
                    // itself.
                    VideoInputChanged(this, new VideoSourceChangedEventArgs(req.VideoInputDevice));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(AudioInputChangedReq))
            {
                var req = eventArgs.xmlEvent as AudioInputChangedReq;
                if (AudioInputChanged != null)
                {
                    AudioInputChanged(this, new AudioInputSourceChangedEventArgs(req.AudioInputDevice));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(AudioOutputChangedReq))
            {
                var req = eventArgs.xmlEvent as AudioOutputChangedReq;
                if (AudioOutputChanged != null)
                {
                    AudioOutputChanged(this, new AudioOutputSourceChangedEventArgs(req.AudioOutputDevice));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(NicChangedReq))
            {
                var req = eventArgs.xmlEvent as NicChangedReq;
                if (NicChanged != null)
                {
                    // Only the new address string is forwarded to handlers.
                    NicChanged(this, new NicChangedEventArgs(req.strNewIpAddr));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(AppContentClosedReq))
            {
                var req = eventArgs.xmlEvent as AppContentClosedReq;
                if (AppContentFileClosed != null)
                {
                    AppContentFileClosed(this, new EventArgs());
                    // Logged only when the event had a subscriber.
                    LogManager.Debug(">>>>>> fired the appcontent file closed event in service engine.");
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(OnMonitorInputsChangedReq))
            {
                var req = eventArgs.xmlEvent as OnMonitorInputsChangedReq;
                if (MonitorInputsChanged != null)
                {
                    MonitorInputsChanged(this, new MonitorInputsChangedEventArgs(req.Monitor));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(VideoRenderInfoChangedReq))
            {
                var req = eventArgs.xmlEvent as VideoRenderInfoChangedReq;
                // Logged before the subscriber check, so it appears even when nobody listens.
                LogManager.Debug(string.Format("get video render info changed log. SSRC : {0}; Surface : {1} ", req.ssrc, req.pSurface));
                if (this.VideoRenderInfoChanged != null)
                {
                    // The surface, frame-ready event, lock object and window id are forwarded
                    // unchanged for the renderer to use.
                    this.VideoRenderInfoChanged(this, new VideoRenderInfoChangedEventArgs(req.ssrc, req.pSurface, req.frameReadyEvent, req.lockObject, req.windowId));
                }
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SetFeccFlag2UIReq))
            {
                var req = eventArgs.xmlEvent as SetFeccFlag2UIReq;
                if (this.FeccFlagChanged != null)
                    FeccFlagChanged(this, new FeccFlagChangedEventArgs(req));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(TrialNotificationReq))
            {
                var req = eventArgs.xmlEvent as TrialNotificationReq;
                if (this.TrialNotificationEvent != null)
                    this.TrialNotificationEvent(this, new TrialNotificationEventArgs(req.days));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SetAudioOnlyFlagReq))
            {
                var req = eventArgs.xmlEvent as SetAudioOnlyFlagReq;
                if (this.AudioOnlyChanged != null)
                    this.AudioOnlyChanged(this, new AudioOnlyChangedEventArgs(req.terminalId, req.flag));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SVCRefreshLayoutReq))
            {
                var req = eventArgs.xmlEvent as SVCRefreshLayoutReq;
                if (this.SVCRefreshLayoutEvent != null)
                    SVCRefreshLayoutEvent(this, new SVCRefreshLayoutEventArgs(req));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SVCRefreshActiveSpeakerReq))
            {
                var req = eventArgs.xmlEvent as SVCRefreshActiveSpeakerReq;
                if (this.SVCActivespeakerChanged != null)
                    this.SVCActivespeakerChanged(this, new SVCActivespeakerChangedEventArgs(req.ssrc, req.isActive));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(ChannelStatusChangedReq))
            {
                var req = eventArgs.xmlEvent as ChannelStatusChangedReq;
                if (this.ChannelStatusChanged != null)
                    this.ChannelStatusChanged(this, new ChannelStatusChangedEventArgs(req.SvcVideoChannelParam));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SystemMuteStatusChangedReq))
            {
                var req = eventArgs.xmlEvent as SystemMuteStatusChangedReq;
                if (this.SystemMutedStatusChanged != null)
                    this.SystemMutedStatusChanged(this, new SystemMuteStatusChangedEventArgs(req.device, req.muted));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(AECStatusChangedReq))
            {
                var req = eventArgs.xmlEvent as AECStatusChangedReq;
                if (this.AECStatusChanged != null)
                    this.AECStatusChanged(this, new AECStatusChangedEventArgs(req.status));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(AppContentLayeredStatusChangedReq))
            {
                var req = eventArgs.xmlEvent as AppContentLayeredStatusChangedReq;
                if (this.ContentCoverChanged != null)
                    this.ContentCoverChanged(this, new ContentChangedEventArgs(req.newLayeredValue));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(SoftwareUpdateNotifyReq))
            {
                var req = eventArgs.xmlEvent as SoftwareUpdateNotifyReq;
                if (this.SoftwareUpdateResponsReceived != null)
                    this.SoftwareUpdateResponsReceived(this, new SoftwareUpdateResponseEventArgs(req.SoftwareUpdateMessage));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(RoomDeviceArrayUpdateReq))
            {
                var req = eventArgs.xmlEvent as RoomDeviceArrayUpdateReq;
                if (this.RoomDeviceArrayUpdateReceived != null)
                    this.RoomDeviceArrayUpdateReceived(this, new RoomDeviceArrayUpdateEventArgs(req.RoomDevice));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(RoomDeviceNotifyReq))
            {
                var req = eventArgs.xmlEvent as RoomDeviceNotifyReq;
                if (this.RoomDeviceCommandReceived != null)
                    this.RoomDeviceCommandReceived(this, new RoomDeviceCommandReceivedEventArgs(req.type, req.value));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(MP2UIReq))
            {
                var req = eventArgs.xmlEvent as MP2UIReq;
                if (MP2UIReceived != null)
                    MP2UIReceived.Invoke(this, new MP2UIEventArgs(req.req));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(CC2UIReq))
            {
                var req = eventArgs.xmlEvent as CC2UIReq;
                if (CC2UIReceived != null)
                    CC2UIReceived.Invoke(this, new CC2UIEventArgs(req.req));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(CalendarListReq))
            {
                var req = eventArgs.xmlEvent as CalendarListReq;
                if (CalendarInfoChanged != null)
                    CalendarInfoChanged.Invoke(this, new CalendarInfoChangedEventArgs(req));
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(RealPresenceDesktop.Model.CCE.CCEPairStatusChangedEventArgs))
            {
                var req = eventArgs.xmlEvent as RealPresenceDesktop.Model.CCE.CCEPairStatusChangedEventArgs;
                if (this.CCEPairStatusChanged != null)
                    this.CCEPairStatusChanged(this, req);
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(RealPresenceDesktop.Model.CCE.CCEResponseReceivedEventArgs))
            {
                var req = eventArgs.xmlEvent as RealPresenceDesktop.Model.CCE.CCEResponseReceivedEventArgs;
                // Formats the handler delegate into the log, which shows an empty value when there
                // are no subscribers.
                RealPresenceDesktop.Utilities.LogManager.Debug(string.Format("CCEResponseReceived -> {0}", this.CCEResponseReceived));
                if (this.CCEResponseReceived != null)
                    this.CCEResponseReceived(this, req);
            }
            else if (eventArgs.xmlEvent.GetType() == typeof(BandwidthLimitationReq))
            {
                var req = eventArgs.xmlEvent as BandwidthLimitationReq;
                // The request is logged even when no handler is attached.
                RealPresenceDesktop.Utilities.LogManager.Debug(string.Format("BandwidthLimitationReqReceived -> {0}", req));
                if (this.BandwidthLimitationReceived != null)
                {
                    this.BandwidthLimitationReceived(this, new BandwidthLimitationEventArgs(req));
                }
            }
        }
        
        /// <summary>
        /// Subscribed to MP2UIReceived in the constructor. It checks three string forms in order
        /// and ignores any value that matches none of them. For "YouAreMuted|Notify|True", the
        /// fixed pattern is 19 characters long, so Substring(19) yields "True". The remaining text
        /// must be something bool.Parse accepts, such as "True" or "false", or it throws
        /// FormatException.
        /// </summary>
        public void OnMP2UIReceived(object sender, MP2UIEventArgs args)
        {
            if (args.m_value.StartsWith("YouAreMuted"))
            {
                const string pattern = "YouAreMuted|Notify|";
                bool isMuted = bool.Parse(args.m_value.Substring(pattern.Length));
                YouAreMutedChangedEventArgs isMutedInfo = new YouAreMutedChangedEventArgs(isMuted);
                if (YouAreMutedNotifyRecieved != null)
                    YouAreMutedNotifyRecieved(this, isMutedInfo);
            }
            else if (args.m_value.Equals("{ \"DeviceType\": \"Speaker\", \"MessageID\": \"DeviceFailedEvent\" }"))
            {
                if (BadSpeakerNotifyRecieved != null)
                {
                    BadSpeakerNotifyRecieved(this, new EventArgs());
                }
            }
            else if (args.m_value.StartsWith("[CC]"))
            {
                if (this.CloseCaptionReceived != null)
                {
                    this.CloseCaptionReceived(this, new CloseCaptionEventArgs(args.m_value.Replace("[CC]","")));
                }
            }
        }

        /// <summary>
        /// CC2UI messages are ';'-separated key=value parts, and the leading MessageType part
        /// selects the branch. Each value is the text after the first '='. A part without '=' gives
        /// IndexOf -1, so Substring(0) returns the whole part. Keys are matched with StartsWith,
        /// and a later part with a matching key overwrites an earlier one.
        /// </summary>
        private void OnCC2UIReceived(object sender, CC2UIEventArgs e)
        {
            if (e.m_value.StartsWith("MessageType=ReLoginReq"))
            {
                var arg = e.m_value;
                // For example, "MessageType=ReLoginReq;IpAddress=a;DnsServer=b" splits into three
                // parts and yields ipAddress "a" and Dns "b".
                string[] eventContent = arg.Split(';');
                string ipAddress = string.Empty;
                string Dns = string.Empty;
                foreach (var item in eventContent)
                {
                    if (item.StartsWith("IpAddress"))
                    {
                        ipAddress = item.Substring(item.IndexOf("=") + 1);
                    }
                    else if (item.StartsWith("DnsServer"))
                    {
                        Dns = item.Substring(item.IndexOf("=") + 1);
                    }
                }
                // Raised even when neither key appeared, and the missing values are passed on as
                // empty strings.
                if (ReLoginReqReceived != null)
                {
                    ReLoginReqReceived(this, new ReLoginReqEventArgs(ipAddress, Dns));
                }
            }
            else if (e.m_value.StartsWith("MessageType=ProbeEvent"))
            {
                var arg = e.m_value;
                string[] eventContent = arg.Split(';');
                string status = string.Empty;
                string defaultDomain = string.Empty;
                string rememberPassword = string.Empty;
                foreach (var item in eventContent)
                {
                    if (item.StartsWith("status"))
                    {
                        status = item.Substring(item.IndexOf("=") + 1);
                    }
                    else if (item.StartsWith("defaultDomain"))
                    {
                        defaultDomain = item.Substring(item.IndexOf("=") + 1);
                    }
                    else if (item.StartsWith("rememberPassword"))
                    {
                        rememberPassword = item.Substring(item.IndexOf("=") + 1);
                    }
                }
                // Status text maps one-to-one onto ProbeDomainStatus; "TIMEOUT" maps to the TIMOUT
                // member. Any other status, including a missing one, raises nothing.
                if (status == "PROBE_SUCCESS")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.PROBE_SUCCESS, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "TIMEOUT")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.TIMOUT, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "NETWORK_ERROR")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.NETWORK_ERROR, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "PEER_CERT_ERROR")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.PEER_CERT_ERROR, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "SELF_CERT_ERROR")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.SELF_CERT_ERROR, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "INVALID_CREDENTIAL")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.INVALID_CREDENTIAL, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "LICENSE_ERROR")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.LICENSE_ERROR, defaultDomain, rememberPassword));
                    }
                }
                else if (status == "INVALID_SERVER")
                {
                    if (ProbeDomainReceived != null)
                    {
                        ProbeDomainReceived(this, new ProbeDomainEventArgs(ProbeDomainStatus.INVALID_SERVER, defaultDomain, rememberPassword));
                    }
                }
            }
            else if (e.m_value.StartsWith("MessageType=autoDiscoveryStatus"))
            {
                var arg = e.m_value;
                string[] eventContent = arg.Split(';');
                string userID = string.Empty;
                string status = string.Empty;
                string cause = string.Empty;
                foreach (var item in eventContent)
                {
                    if (item.StartsWith("userID"))
                    {
                        userID = item.Substring(item.IndexOf("=") + 1);
                    }
                    else if (item.StartsWith("status"))
                    {
                        status = item.Substring(item.IndexOf("=") + 1);
                    }
                    else if (item.StartsWith("cause"))
                    {
                        cause = item.Substring(item.IndexOf("=") + 1);                    
                    }
                }
                // Only these two status strings raise the event; any other status is ignored. The
                // cause text is passed on as it was parsed.
                if (status == "DISCOVERY_SUCCESS")
                {
                    if (AutoDiscoveryReceived != null)
                    {
                        AutoDiscoveryReceived(this, new AutoDiscoveryEventArgs(AutoDiscoveryStatus.SUCCESS, userID, cause));
                    }
                }
                else if (status == "DISCOVERY_FAILURE")
                {
                    if (AutoDiscoveryReceived != null)
                    {
                        AutoDiscoveryReceived(this, new AutoDiscoveryEventArgs(AutoDiscoveryStatus.FAILED, userID, cause));
                    }
                }
            }
        }

        /// <summary>
        /// Logs the reported status, then raises ServiceEngineStatusChanged with null args, so the
        /// status value itself is not handed to subscribers.
        /// </summary>
        private void ServiceEngineStatusProcessor(object sender, ServiceEngineStatusEventArgs args)
        {
            ServiceEngineStatusEventArgs eventArgs = args;
            LogManager.Debug("Service Engine status is {0}", eventArgs.Status);

            // fire engine status event
            if (this.ServiceEngineStatusChanged != null)
            {
                this.ServiceEngineStatusChanged(this, null);
            }
        }
        #endregion
        #region
        /// <summary>
        /// Pairs the original sender with its args so that both survive the queue. The processor
        /// methods receive this sender, but the events they raise use the dispatcher as sender.
        /// </summary>
        private class ServiceEngineMessage
        {
            public ServiceEngineMessage(object sender, EventArgs e)
            {
                this.Sender = sender;
                this.Event = e;
            }
            public object Sender { get; set; }
            public EventArgs Event { get; set; }
        }
        #endregion

    }
    #endregion
}
