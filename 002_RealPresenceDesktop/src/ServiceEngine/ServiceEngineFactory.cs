/*
 * Builds, once per process, the set of service engines the application uses and hands them out
 * through interface-typed getters. A single eagerly created instance holds every engine. The
 * constructor creates most engines against the shared ServiceEngine, takes some from their own
 * static accessors, and builds two on top of the media engine. One ServiceEngineEventDispatcher
 * object backs every dispatcher getter, so all the dispatcher interfaces handed out refer to the
 * same object, and this class keeps that object's UI dispatcher in step.
 */
using System.Windows.Threading;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.ServiceEngine.XMPPEngine;

namespace RealPresenceDesktop.ServiceEngine
{
    internal class ServiceEngineFactory
    {
        /// <summary>
        /// Created by the static field initializer, so the private constructor runs once and every
        /// caller of Instance shares the same engine objects.
        /// </summary>
        private static readonly ServiceEngineFactory _instance = new ServiceEngineFactory();
        private ServiceEngine _engine = null;
        private CallEngine _callEngine = null;
        private MediaEngine _mediaEngine = null;
        private CallControlManager _callContrlManager = null;
        private ServiceEngineEventDispatcher _eventDispatcher = null;
        private CMAProvisionEngine _cmaProvisionEngine = null;
        private LDAPEngine _LDAPEngine = null;
        private IXMPPEngine _XMPPEngine = null;
        private LicenseManageEngine _licenseManageEngine = null;
        private PPCIPEngine _ppcipEngine = null;
        private RoomControlEngine _roomControlEngine = null;
        private UrMutedEngine _urMutedEngine = null;
        private FaceLightenEngine _faceLightenEngine = null;
        private CalendarEngine _calendarEngine = null;
        private CCEEngine _cceEngine = null;
        private CloseCaptionEngine _closeCaptionEngine = null;

        private Dispatcher _uiDispatcher = null;
        /// <summary>
        /// Setting a different dispatcher also pushes it onto the shared event dispatcher, so
        /// events raised through any dispatcher interface returned here use the same UI dispatcher.
        /// Setting the current value again does nothing.
        /// </summary>
        public Dispatcher UIDispatcher
        {
            set
            {
                if (_uiDispatcher != value)
                {
                    _uiDispatcher = value;
                    if (_eventDispatcher != null)
                        _eventDispatcher.UIDispatcher = _uiDispatcher;
                }
            }
            get
            {
                return _uiDispatcher;
            }
        }
        
        /// <summary>
        /// Order matters here: _engine is assigned before the engines built from it, and
        /// _mediaEngine must exist before UrMutedEngine and FaceLightenEngine receive it, or they
        /// would be constructed with null.
        /// </summary>
        private ServiceEngineFactory()
        {
            _engine = ServiceEngine.Instance;
            _eventDispatcher = ServiceEngineEventDispatcher.Instance;
            _callEngine = new CallEngine(_engine);
            _mediaEngine = new MediaEngine(_engine);
            _callContrlManager = new CallControlManager(_engine);
            _cmaProvisionEngine = new CMAProvisionEngine(_engine);
            _LDAPEngine = new LDAPEngine(_engine);
            // The XMPP, PPCIP, room control and CCE engines come from their own static accessors
            // rather than being constructed here, so other code reaching those accessors may get
            // the same objects.
            _XMPPEngine = XMPPClient.getInstance();
            _licenseManageEngine = new LicenseManageEngine(_engine);
            _ppcipEngine = PPCIPEngine.Instance();
            _roomControlEngine = RoomControlEngine.Instance(_engine);
            _urMutedEngine = new UrMutedEngine(_mediaEngine);
            _faceLightenEngine = new FaceLightenEngine(_mediaEngine);
            _calendarEngine = new CalendarEngine(_engine);
            _cceEngine = CCEEngine.Instance;
            _closeCaptionEngine = new CloseCaptionEngine(_engine);
        }

        public static ServiceEngineFactory Instance()
        {
            return _instance;
        }

        public ICallEngine GetCallEngine()
        {
            return _callEngine;
        }

        public ICallControlManager GetCallControlManager()
        {
            return _callContrlManager;
        }

        public IMediaEngine GetMediaEngine()
        {
            return _mediaEngine;
        }


        public ICMAProvisionEngine GetCMAProvisionEngine()
        {
            return _cmaProvisionEngine;
        }
        public ILDAPEngine GetLDAPEngine()
        {
            return _LDAPEngine;
        }
        public IXMPPEngine GetXMPPEngine()
        {
            return _XMPPEngine;
        }

        /// <summary>
        /// Each dispatcher getter returns the same _eventDispatcher object, only viewed through a
        /// different interface.
        /// </summary>
        public ICallEventDispatcher GetCallEventDispatcher()
        {
            return _eventDispatcher;
        }
        
        public ICallControlManagerEventDispatcher GetCallControlManagerEventDispatcher()
        {
            return _eventDispatcher;
        }
        
        public IMediaEventDispatcher GetMediaEventDispatcher()
        {
            return _eventDispatcher;
        }
        
        public ICMAProvisionEventDispatcher GetCMAProvisionEventDispatcher()
        {
            return _eventDispatcher;
        }
        
        public ILDAPEventDispatcher GetLDAPEventDispatcher()
        {
            return _eventDispatcher;
        }

        public ILicenseManageEngine GetLicenseManageEngine()
        {
            return _licenseManageEngine;
        }

        public ILicenseEventDispatcher GetLicenseEventDispatcher()
        {
            return _eventDispatcher;
        }
        public IPPCIPEngine GetPPCIPEngine()
        {
            return _ppcipEngine;
        }

        public IRoomControlEngine GetRoomControlEngine()
        {
            return _roomControlEngine;
        }
        
        public IRoomControlEventDispatcher GetRoomControlEventDispatcher()
        {
            return _eventDispatcher;
        }

        /// <summary>
        /// Unlike most getters here, this one and GetFaceLightenEngine and GetCloseCaptionEngine
        /// return concrete types rather than interfaces.
        /// </summary>
        public UrMutedEngine GetUrMutedEngine()
        {
            return _urMutedEngine;
        }

        public FaceLightenEngine GetFaceLightenEngine()
        {
            return _faceLightenEngine;
        }

        public ICalendarEngine GetCalendarEngine()
        {
            return _calendarEngine;
        }

        public ICalendarEngineEventDispatcher GetCalendarEngineEventDispatcher()
        {
            return _eventDispatcher;
        }

        public ICCEEngine GetCCEEngine()
        {
            return _cceEngine;
        }

        public ICCEEngineEventDispatcher GetCCEEngineEventDispatcher()
        {
            return _eventDispatcher;
        }

        public CloseCaptionEngine GetCloseCaptionEngine()
        {
            return _closeCaptionEngine;
        }

    }
}
