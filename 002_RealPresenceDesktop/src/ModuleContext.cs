/*
 * Holds one process-wide set of the application's model managers and hands each out through a
 * property, mostly typed as an interface. Initialize builds them all in dependency order from the
 * preference database accessor and the service engine factory's engines and event dispatchers, so
 * several managers share the same dispatchers and preference retriever. Callers must run
 * Initialize before reading any manager property or calling InitPreferenceFromDB,
 * InitCMAConnection, InitNetworkMonitor or InitMonitorInputs, which each forward to one manager's
 * own start-up call. Before Initialize, the manager properties return null, and those that reach
 * through a field throw.
 */
using System;
using System.IO;
using RealPresenceDesktop.Model.LDAP;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.PlaceCallHelper;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.CallStatistics;
using RealPresenceDesktop.Model.Chator;
using RealPresenceDesktop.Model.ErrorManager;
using RealPresenceDesktop.Model.Network;
using RealPresenceDesktop.Model.LicenseManage;
using RealPresenceDesktop.Model.SoftwareUpdate;
using RealPresenceDesktop.Model.Profile;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.Model.MusicMode;
using RealPresenceDesktop.Model.Calendar;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Utilities;
using System.Windows;
using System.Windows.Threading;
using System.Security.Principal;


namespace RealPresenceDesktop
{
    /// <summary>
    /// Only the private constructor can create an instance, so every caller shares the one held in
    /// _instance.
    /// </summary>
    public class ModuleContext
    {
        //
        //Instance
        //
        private static readonly ModuleContext _instance = new ModuleContext();
        /// <summary>
        /// Kept so the UIDispatcher setter can pass a new dispatcher on to the factory; it stays
        /// null until Initialize runs.
        /// </summary>
        private ServiceEngineFactory _serviceEngineFactory;
        private CallManager _callManager;
        private CallServerConnectionMonitor _callServerConnectionMonitor;
        private PlaceCallAssistant _placeCallAssistant;
        private UserPreferenceManager _userPreferenceManager;
        /// <summary>
        /// Public, and also returned by both the AVInputOutputManager and
        /// AvailableAvInputOutputRetriever properties, so all three paths reach this same object.
        /// </summary>
        public AVInputOutputManager _avInputOutputManager;
        /// <summary>
        /// Set in Initialize from the running WPF Application, so it stays null until then.
        /// </summary>
        private string _userPath;
        private string _appName;

        private CMASigninAssistant _cmaSigninAssistant;
        private CMAProvisionManager _cmaConnectionManager;
        
        /// <summary>
        /// Public, and also returned by the PreferenceInflux property. Its retriever is built from
        /// provisioning data, user preferences, CMA connection status and the licence manager, and
        /// is passed on to the call server monitor and the place-call assistant.
        /// </summary>
        public PreferenceInflux _preferenceInflux;
        private ICallStatisticsManager _statisticsManager;

        private XMPPManager _XMPPManager;
        private ChatManager _ChatManager;
        private LDAPManager _LDAPManager;
        private ErrorManager _errManager;
        private NetworkMonitor _networkMonitor;
        private MonitorInputsManager _monitorInputsManager;
        private LicenseManager _licenseManager;
        private SoftwareUpdateManager _softupdaterManager;
        private IProfileManager _profileManager;
        private IMusicModeManager _musicModeManager;
        private ICalendarManager _calendarManager;
        private ICCEManager _cceManager;
        private IPairHistoryManager _pairHistoryManager;
        /// <summary>
        /// Held here and also pushed into the service engine factory by the UIDispatcher setter.
        /// </summary>
        private Dispatcher _uiDispatcher;

        public static ModuleContext Instance
        {
            // Returns the instance created when the type is first initialised, so no call can
            // observe a null here.
            get { return _instance; }
        }

        public StartupStatus PostStartupStatus { get; set; }

        public int InstanceID { get; set; }

        public bool IsCGInstance { get; set; }

        public string CurrentComputerName
        {
            get
            {
                // Read on each access rather than cached.
                return Environment.MachineName;
            }
        }

        public string CurrentWindowsLoginName
        {
            get
            {
                string merged = WindowsIdentity.GetCurrent().Name;
                //Domain name and user name are separated by '\'
                string windowsUserName = merged.Substring(merged.IndexOf('\\') + 1);
                return windowsUserName;
            }
        }

        public Dispatcher UIDispatcher
        {
            get
            {
                return _uiDispatcher;
            }
            set
            {
                // Assigning the same dispatcher again does nothing. A new one reaches the factory
                // only when the factory field is already set, that is after Initialize has run.
                if (_uiDispatcher != value)
                {
                    _uiDispatcher = value;
                    if (null != _serviceEngineFactory)
                        _serviceEngineFactory.UIDispatcher = _uiDispatcher;
                }
            }
        }

        /*****************************
         * call state when start App *
         ****************************/
        public int CurrentSigninMode = 0;
        
        /********************
         * Name in the call *
         ********************/
        public string CurrentDisplayName = "";

        /// <summary>
        /// Construction does no work; all managers are created in Initialize.
        /// </summary>
        private ModuleContext()
        {
        }
        
        /// <summary>
        /// The order matters because later managers take outputs of earlier ones. PreferenceInflux
        /// needs the CMA provision manager and the licence manager, and the call server monitor and
        /// place-call assistant need PreferenceInflux's retriever. Calling it twice replaces every
        /// manager with a new object.
        /// </summary>
        public void Initialize()
        {
            // Called only for its side effect, since the returned object is not kept.
            MediaController.Instance();

            // Created first among the managers because most of those below take its
            // PreferenceRetriever or PreferenceStoreManager.
            _userPreferenceManager = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            _serviceEngineFactory = ServiceEngineFactory.Instance();

            _cmaSigninAssistant = new CMASigninAssistant(_userPreferenceManager.PreferenceRetriever);

            _cmaConnectionManager = new CMAProvisionManager(_serviceEngineFactory.GetCMAProvisionEngine(), _serviceEngineFactory.GetCMAProvisionEventDispatcher(), _userPreferenceManager.PreferenceRetriever);

            _licenseManager = new LicenseManager(_serviceEngineFactory.GetLicenseManageEngine(), _serviceEngineFactory.GetLicenseEventDispatcher());

            // Must follow the CMA provision manager and the licence manager, whose objects it
            // receives.
            _preferenceInflux = new PreferenceInflux(_cmaConnectionManager.ProvisionDataRetriever, _userPreferenceManager.PreferenceRetriever, _cmaConnectionManager.CMAServerConnectionStatus, _licenseManager);

            _callManager = new CallManager(_serviceEngineFactory.GetCallEventDispatcher(), _serviceEngineFactory.GetMediaEventDispatcher(), _serviceEngineFactory.GetCallEngine(), _serviceEngineFactory.GetMediaEngine());

            // Depends on Application.Current, so Initialize needs a running WPF Application.
            _userPath = Utilities.SpecialFolderExtention.GetUserAppDataPath(Application.Current);
            _appName = Utilities.SpecialFolderExtention.GetApplicationName(Application.Current);

            // The file path is the same user app-data folder as _userPath joined with
            // "ProvisionData.xml".
            _callServerConnectionMonitor = new CallServerConnectionMonitor(Path.Combine(SpecialFolderExtention.GetUserAppDataPath(Application.Current), "ProvisionData.xml"), _preferenceInflux.PreferenceInfluxRetriever);

            _avInputOutputManager = new AVInputOutputManager(_serviceEngineFactory.GetMediaEngine(), _serviceEngineFactory.GetMediaEventDispatcher(), _userPreferenceManager.PreferenceRetriever, _userPreferenceManager.PreferenceStoreManager);
            
            // Needs _preferenceInflux, which is created above.
            _placeCallAssistant = new PlaceCallAssistant(_preferenceInflux.PreferenceInfluxRetriever);

            _statisticsManager = new CallStatisticsManager(_serviceEngineFactory.GetMediaEngine());

            _networkMonitor = new NetworkMonitor(_serviceEngineFactory.GetCallControlManagerEventDispatcher());

            _XMPPManager = new XMPPManager(_serviceEngineFactory.GetXMPPEngine(), _serviceEngineFactory.GetCMAProvisionEventDispatcher());

            _LDAPManager = new LDAPManager(_serviceEngineFactory.GetLDAPEngine(), _serviceEngineFactory.GetLDAPEventDispatcher(), _serviceEngineFactory.GetCMAProvisionEventDispatcher());

            _ChatManager = new ChatManager();

            _errManager = new ErrorManager();
            _monitorInputsManager = new MonitorInputsManager(_serviceEngineFactory.GetMediaEngine(), _serviceEngineFactory.GetMediaEventDispatcher());
            _softupdaterManager = new SoftwareUpdateManager(_serviceEngineFactory.GetCMAProvisionEngine(), _serviceEngineFactory.GetCMAProvisionEventDispatcher());

            _profileManager = new ProfileManager(_serviceEngineFactory.GetMediaEngine());

            _musicModeManager = new MusicModeManager();

            _calendarManager = new CalendarManager(_serviceEngineFactory.GetCalendarEngine(), _serviceEngineFactory.GetCalendarEngineEventDispatcher());
            _cceManager = new CCEManager(_serviceEngineFactory.GetCCEEngine(), _serviceEngineFactory.GetCCEEngineEventDispatcher());
        }

        /// <summary>
        /// Returns exactly the result of the preference manager's Init. Because it dereferences
        /// that manager, it throws if Initialize has not run.
        /// </summary>
        public bool InitPreferenceFromDB()
        {
            if (_userPreferenceManager.Init())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        public ICallManager CallManager
        {
            get
            {
                return _callManager;
            }
        }

        public CallServerConnectionMonitor CallServerConnectionMonitor
        {
            get
            {
                return _callServerConnectionMonitor;
            }
        }
                
        public AVInputOutputManager AVInputOutputManager
        {
            get
            {
                return _avInputOutputManager;
            }
        }

        public IPlaceCallAssistant PlaceCallAssistant
        {
            get
            {
                return _placeCallAssistant;
            }
        }
       
        /// <summary>
        /// Reads through _userPreferenceManager, so it throws NullReferenceException before
        /// Initialize. The same holds for UserPrefereneStoreManager and PreferenceInfluxRetriever.
        /// </summary>
        public ISettingRetriever UserPreferenceRetriever
        {
            get
            {
                return _userPreferenceManager.PreferenceRetriever;
            }
        }
        
        public IPreferenceStoreManager UserPrefereneStoreManager
        {
            get
            {
                return _userPreferenceManager.PreferenceStoreManager;
            }
        }

        public CMAProvisionManager CMAConnectionManager
        {
            get
            {
                return _cmaConnectionManager;
            }
        }

        public PreferenceInflux PreferenceInflux
        {
            get 
            {
                return _preferenceInflux;
            }            
        }
        
        public ISettingRetriever PreferenceInfluxRetriever
        {
            get
            {
                return _preferenceInflux.PreferenceInfluxRetriever;
            }
        }
        
        public string UserPath
        {
            get
            {
                return _userPath;
            }
        }

        public string ApplicationName
        {
            get
            {
                return _appName;
            }
        }
               
        public ICallStatisticsManager StatisticsManager
        {
            get
            {
                return _statisticsManager;
            }
        }

        public ILDAPManager LDAPManager
        {
            get
            {
                return _LDAPManager;
            }
        }

        public IChatManager ChatManager
        {
            get
            {
                return _ChatManager;
            }
        }
        public IXMPPManager XMPPManager
        {
            get
            {
                return _XMPPManager;
            }
        }

        /// <summary>
        /// Returns the same object as the AVInputOutputManager property, seen through a narrower
        /// interface.
        /// </summary>
        public IAvailableAvInputOutputRetriever AvailableAvInputOutputRetriever
        {
            get
            {
                return _avInputOutputManager;
            }
        }

        public IErrorManager ErrorManager
        {
            get 
            {
                return _errManager;
            }
        }

        public ICMASigninAssistant CmaSigninAssistant
        {
            get
            {
                return _cmaSigninAssistant;
            }
        }

        /// <summary>
        /// Forwards the sign-in assistant's result, so it must follow Initialize.
        /// </summary>
        public bool InitCMAConnection()
        {
            return _cmaSigninAssistant.InitCMAServerConnection();
        }

        public INetworkMonitor NetworkMonitor
        {
            get
            {
                return _networkMonitor;
            }
        }

        /// <summary>
        /// Returns the network monitor's own Init result, so it must follow Initialize.
        /// </summary>
        public bool InitNetworkMonitor()
        {
            return _networkMonitor.Init();
        }

        public IAvailabeMonitorInputs MonitorInputsManager
        {
            get
            {
                return _monitorInputsManager;
            }
        }

        /// <summary>
        /// Returns the monitor inputs manager's Initialize result, so it must follow Initialize.
        /// </summary>
        public bool InitMonitorInputs()
        {
            return _monitorInputsManager.Initialize();
        }

        public ILicenseManager LicenseManager
        {
            get
            {
                return _licenseManager;
            }
        }

        public SoftwareUpdateManager SoftUpdateManager
        {
            get
            {
                return _softupdaterManager;
            }
        }

        public IProfileManager ProfileManager
        {
            get
            {
                return _profileManager;
            }
        }

        public IMusicModeManager MusicModeManager
        {
            get
            {
                return _musicModeManager;
            }
        }

        public ICalendarManager CalendarManager
        {
            get
            {
                return _calendarManager;
            }
        }
        
        public ICCEManager CCEManager
        {
            get 
            {
                return _cceManager;
            }
        }
    }
}
