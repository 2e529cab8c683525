/*
 * Runs the application's launch in two phases, each built as a tree of named pipeline stages.
 * Startup copies the provisioning file, then groups one sequence that loads the port map and
 * starts logging and the service engine with another that initializes the database and
 * preferences. PostStartup then runs CMA login, call-server connection, miscellaneous monitors,
 * licensing and audio/video setup. Stage messages are logged and forwarded as ProgressChanged,
 * first-phase errors land in LastError, and ShutDown closes call sessions and undoes the
 * post-startup tree before the startup one.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

using RealPresenceDesktop.Model.PipelineAction;

using RealPresenceDesktop.Utilities;

using RealPresenceDesktop.Model.CallHistory;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.ServiceEngine;


namespace RealPresenceDesktop.Model.Startup
{
    public class StartupManager
    {
        /// <summary>
        /// Raised only by the Status setter, with null event args; Startup writes the field
        /// directly and so never raises it.
        /// </summary>
        public EventHandler StartupStatusChanged;

        /// <summary>
        /// Single shared instance created eagerly; Instance() returns it, although the public
        /// constructor still allows separate instances.
        /// </summary>
        private static readonly StartupManager _instance = new StartupManager();

        private StartupStatus _status = StartupStatus.Unstart;
        /// <summary>
        /// Tracked apart from _status so the two phases report independently; its setter also
        /// mirrors the value into ModuleContext.
        /// </summary>
        private StartupStatus _postStartupStatus = StartupStatus.Unstart;

        private IPipelineStage _startupPipeline;
        private IPipelineStage _postStartupPipeline;

        /// <summary>
        /// Raised only when PostStartupStatus changes to Success, not on Startuping or Fail.
        /// </summary>
        public event EventHandler OnStartupStatusChanged;

        /// <summary>
        /// Receives each pipeline action message with a percentage of 0, so subscribers get status
        /// text rather than a measured fraction.
        /// </summary>
        public EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public StartupManager()
        {

        }

        public StartupStatus Status
        {
            get { return this._status; }
            set
            {
                // Equal values are ignored, so assigning the same status twice raises the event
                // once.
                if (this._status != value)
                {
                    this._status = value;
                    if (this.StartupStatusChanged != null)
                    {
                        this.StartupStatusChanged(this, null);
                    }
                }
            }
        }

        public StartupStatus PostStartupStatus
        {
            get { return this._postStartupStatus; }
            set {
                if (this._postStartupStatus != value) 
                {
                    this._postStartupStatus = value;
                    // Mirrored into ModuleContext before notifying, so OnStartupStatusChanged
                    // handlers already see the new value there.
                    ModuleContext.Instance.PostStartupStatus = value;
                    if (value == StartupStatus.Success && this.OnStartupStatusChanged != null)
                    {
                        this.OnStartupStatusChanged(this, null);
                    }
                }
            }
        }

        private string _lastError;

        public string LastError{
            get{ return _lastError;}
            set{_lastError = value;}
        }

        public static StartupManager Instance()
        {
            return _instance;
        }

        public void Startup()
        {
            // Written through the field rather than the property, so none of these transitions
            // raise StartupStatusChanged.
            _status = StartupStatus.Startuping;

            // A fresh tree is built on each call and replaces the stored one that ShutDown later
            // undoes.
            _startupPipeline = CreateStartupPipeline();

            // The Do result only picks Success or Fail here; rollback of started stages happens in
            // ShutDown.
            if (_startupPipeline.Do())
            {
                _status = StartupStatus.Success;
            }
            else
            {
                _status = StartupStatus.Fail;
            }
        }

        public void PostStartup()
        {
            // Going through the property mirrors each step into ModuleContext; only the final
            // Success raises OnStartupStatusChanged.
            PostStartupStatus = StartupStatus.Startuping;

            _postStartupPipeline = CreatePostStartupPipeline();
            if (_postStartupPipeline.Do())
            {
                PostStartupStatus = StartupStatus.Success;
            }
            else
            {
                PostStartupStatus = StartupStatus.Fail;
            }
        }

        

        public void ShutDown()
        {
            // Sessions are closed before either tree's Undo runs, whose stages include
            // FiniCallServerConnection and the service engine's Stop.
            if (ModuleContext.Instance.CallManager != null)
            {
                foreach (ICallSession session in ModuleContext.Instance.CallManager.callSessions)
                {
                    session.close();
                }
            }

            // Null checks cover ShutDown before Startup or PostStartup ran; post-startup is undone
            // first, the reverse of build order.
            if (_postStartupPipeline != null)
            {
                _postStartupPipeline.Undo();
            }

            if (_startupPipeline != null)
            {
                _startupPipeline.Undo();
            }
        }

        /// <summary>
        /// Wraps the void start call in the bool form the pipeline delegates use, returning true
        /// whenever the call returns normally.
        /// </summary>
        private bool TempStartCallHistoryRecorder()
        {
            CallHistoryManager.Instance.StartCallHistoryRecorder();
            return true;
        }
        
        private bool StartLogServer()
        {
            // Threshold is set to DEBUG, so the debug-level pipeline messages logged in
            // OnStartPipelineNotification are recorded.
            LogManager.Start();

            LogManager.SetThreshold(LogManager.LEVEL.DEBUG);

            return true;
        }

        /// <summary>
        /// Passed as the undo delegate of the log-server stage, pairing with StartLogServer.
        /// </summary>
        private void StopLogServer()
        {
            LogManager.Stop();
        }

        /// <summary>
        /// Returns true whenever LoadPortMap returns normally, so this stage reports no failure
        /// through its result.
        /// </summary>
        private bool PortProbe()
        {
            NetworkUtil.LoadPortMap();

            return true;
        }

        /// <summary>
        /// Builds but does not run the startup tree; Startup calls Do on the returned root, whose
        /// notifications are already wired.
        /// </summary>
        private IPipelineStage CreateStartupPipeline()
        {
            // Top-level sequence: the folder check comes first, then the grouped sequences, so
            // ProvisionData.xml and the working directory are in place before the preference
            // stages run.
            SequentialPipelineStage mainStages = new SequentialPipelineStage(StringUtils.GetString("RPD_STARTUP_LAUNCHRPD"));

            // The third argument is the undo delegate; it is null here and for most stages, while
            // StartLogServer pairs with StopLogServer and SyncStart with Stop.
            IPipelineStage tempReformatProvisionData = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_CHECKFOLDER"), TemporaryCheckFolderExist, null);

            mainStages.AddSubStage(tempReformatProvisionData);
            
            // Groups two sequences, P1 for port map, logging and service engine, and P2 for
            // database, preferences and provisioning defaults; within each, stages follow the
            // order they are added.
            ParallelPipelineStage parallelStages = new ParallelPipelineStage(StringUtils.GetString("RPD_STARTUP_PARALLELSP"));

            SequentialPipelineStage startupSequence_P1 = new SequentialPipelineStage(StringUtils.GetString("RPD_STARTUP_STARTUPP1"));

            IPipelineStage portProbing = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_PROBING"), PortProbe, null);
            startupSequence_P1.AddSubStage(portProbing);

            // Log server start comes after port probing and before the service engine within P1.
            IPipelineStage launchLS = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_LAUNCHLS"), StartLogServer, StopLogServer);
            startupSequence_P1.AddSubStage(launchLS);

            IPipelineStage launchSE = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_LAUNCHSE"), ServiceEngineConnector.Instance.SyncStart, ServiceEngineConnector.Instance.Stop);
            startupSequence_P1.AddSubStage(launchSE);

            SequentialPipelineStage startupSequence_P2 = new SequentialPipelineStage(StringUtils.GetString("RPD_STARTUP_STARTUPP2"));

            // P2 order matters: the database is initialized before preferences are loaded from it,
            // and preferences are loaded before ValidateUserPreference fills missing keys and
            // before the default provisioning data and influx init.
            IPipelineStage initDB = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_INITDBS"), DBManager.Instance.Initialize, null);
            startupSequence_P2.AddSubStage(initDB);

            IPipelineStage initUserPreference = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_INITPFD"), ModuleContext.Instance.InitPreferenceFromDB, null);
            startupSequence_P2.AddSubStage(initUserPreference);

            IPipelineStage validateUserPreference = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_VALIDUP"), ValidateUserPreference, null);
            startupSequence_P2.AddSubStage(validateUserPreference);

            IPipelineStage defaultProvision = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_INITIALIZEDPD"), ModuleContext.Instance.CMAConnectionManager.InitialDefaultProvisionData, null);
            startupSequence_P2.AddSubStage(defaultProvision);

            IPipelineStage provisionInflux = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_INITIALIZEDPD"), ModuleContext.Instance.PreferenceInflux.Init, null);
            startupSequence_P2.AddSubStage(provisionInflux);

            parallelStages.AddSubStage(startupSequence_P1);
            parallelStages.AddSubStage(startupSequence_P2);

            mainStages.AddSubStage(parallelStages);

            // Only this tree wires ErrorNotification, so LastError reflects failures from the
            // startup phase alone.
            mainStages.ActionNotification += OnStartPipelineNotification;
            mainStages.ErrorNotification += OnStartPipelineErrorNotification;

            return mainStages;

        }

        /// <summary>
        /// Built fresh on each PostStartup call; App.CallCommand is read at build time, so it
        /// decides which stages exist.
        /// </summary>
        private IPipelineStage CreatePostStartupPipeline()
        {
            // Two branches are grouped: call-server setup (CMA login, connection, miscellaneous
            // actions) and licensing plus audio/video initialization.
            ParallelPipelineStage parrallelPipeline = new ParallelPipelineStage(StringUtils.GetString("RPD_STARTUP_POSTSRPD"));

            SequentialPipelineStage callServerInitSquential = new SequentialPipelineStage(StringUtils.GetString("RPD_STARTUP_INITIALIZESC"));
            IPipelineStage loginCMA = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_LOGINCMAS"), ModuleContext.Instance.InitCMAConnection, ModuleContext.Instance.CMAConnectionManager.Stop);

            // Don't login CMA if command line launched by Outlook
            if (App.CallCommand == null)
                callServerInitSquential.AddSubStage(loginCMA);

            // Added in every launch mode with FiniCallServerConnection as its undo, and placed
            // after the CMA login whenever that stage is present.
            IPipelineStage connectCallServer = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_CONNECTINGCS"), ModuleContext.Instance.CallServerConnectionMonitor.InitCallServerConnection, ModuleContext.Instance.CallServerConnectionMonitor.FiniCallServerConnection);
            callServerInitSquential.AddSubStage(connectCallServer);

            // Runs last in its sequence, after the call-server connection stage.
            IPipelineStage miscStartup = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_STARTINGCR"), MiscellaneousStartupActions, null);
            callServerInitSquential.AddSubStage(miscStartup);

            parrallelPipeline.AddSubStage(callServerInitSquential);

            SequentialPipelineStage startLicense = new SequentialPipelineStage(StringUtils.GetString("RPD_STARTUP_CHECKINGLICENSE"));
            IPipelineStage llicence = null;
            // With a call command present, the license stage is left out and this sequence holds
            // only the audio/video initialization.
            if (App.CallCommand == null)
            {
                llicence = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_CHECKINGLICENSE"), ViewUtils.StartLicenseModule, null);
                startLicense.AddSubStage(llicence);
            }
            
            IPipelineStage initAvo = new RelayPipelineStage(StringUtils.GetString("RPD_STARTUP_INITAVO"), ModuleContext.Instance.AVInputOutputManager.Initialize, null);

            startLicense.AddSubStage(initAvo);

            parrallelPipeline.AddSubStage(startLicense);

            // Only ActionNotification is wired here, so post-startup errors do not update
            // LastError.
            parrallelPipeline.ActionNotification += OnStartPipelineNotification;

            return parrallelPipeline;
        }

        private void OnStartPipelineNotification(object sender, PipelineActionNotificationEventArgs args)
        {
            // Each message is logged at debug level and forwarded; nothing is raised when
            // ProgressChanged has no subscribers.
            LogManager.Debug(args.Message);
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this, new ProgressChangedEventArgs(0, args.Message));
            }
        }

        private void OnStartPipelineErrorNotification(object sender, PipelineActionNotificationEventArgs args)
        {
            // Overwrites rather than accumulates, so only the most recent error message is kept.
            LastError = args.Message;
        }

        /// <summary>
        /// This piece of code is used to prepare ProvisionData.xml file for the usage from the localAppData folder.
        ///  In RPD 2.1, we need to stop the writing activity to the Program Files folder . This 
        ///    piece of code is temporary used for the ProvisionData.xml file, but not the  
        ///    permenat solution of solving the similar issues.
        /// </summary>
        /// <returns></returns>
        private bool TemporaryCheckFolderExist()
        {
            //Step 1:
            //   Check the folder of %localAppData%/RealPresenceDesktop to see if it is existing
            //Step 2:
            //  If %localAppData%/RealPresenceDesktop could not be found, create the folder in step. 
            //Step 3:
            //  Copy the ProvisionData.xml file from the application folder to the localAppData folder,
            //    overwriting any existing file.

            // Get Local AppData directory
            string path = SpecialFolderExtention.GetUserAppDataPath(System.Windows.Application.Current);

            // if it is not existing, create the folder of the path
            if (path != string.Empty && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // copy the file ProvisionData.xml from app folder to localAppData folder
            string userProvisionPath = Path.Combine(path, "ProvisionData.xml");

            // get application path
            string appPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            // Set current path location, in order to found the right file
            // In a unit test project, the MainModule.FileName is in Visual studio install location
            Directory.SetCurrentDirectory(appPath);
            // Source and destination share the file name and differ only in folder: executable
            // directory versus user app-data folder.
            string systemProvisionPath = Path.Combine(appPath, "ProvisionData.xml");

            // Passing true overwrites an existing user copy, so every launch replaces the user's
            // ProvisionData.xml with the one next to the executable.
            File.Copy(systemProvisionPath, userProvisionPath, true);

            // Reports success whenever the copy completes; an IO exception leaves the method
            // instead of a false result.
            return true;
        }

        /// <summary>
        /// Returns true even after a step threw, so this stage never reports failure.
        /// </summary>
        private bool MiscellaneousStartupActions()
        {
            try
            {
                // All steps share one try block: if one throws, the later ones, including the
                // auto-start check, are skipped and the exception is only logged.
                TempStartCallHistoryRecorder();
                
                ModuleContext.Instance.InitNetworkMonitor();
                ModuleContext.Instance.InitMonitorInputs();

                // Runs after Startup's preference stages, so the AUTO_START_PROGRAM item it reads
                // is already loaded.
                AutoStartManager asMgr = new AutoStartManager();
                asMgr.CheckAutoStartState();
            }
            catch (Exception e)
            {
                LogManager.Exception(e);
            }
            return true;
        }

        private bool ValidateUserPreference()
        {
            // The following action validates the key-value pair in PreferenceData.db, if any
            // key-values pair does not exist, then it will be created. Finally the validated
            // user preference on memory is saved to disk, PreferenceData.db.
            
            PreferenceItem item_CMA_SignIn_Mode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.CMA_SIGN_IN_MODE);

            // Each block follows one rule: look up the key and, only when absent, add an item with
            // a default, leaving stored values untouched; a stored SCENARIO_SELECTION_INDEX of 2
            // stays 2, a missing one becomes 0.
            if (item_CMA_SignIn_Mode == null)
            {
                item_CMA_SignIn_Mode = new PreferenceItem(PreferenceKey.CMA_SIGN_IN_MODE, CMASignInMode.Enterprise.ToString());
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_CMA_SignIn_Mode);
            }

            PreferenceItem item_RPCloud_CMA_User_Name = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.RPCLOUD_CMA_USER_NAME);

            if (item_RPCloud_CMA_User_Name == null)
            {
                item_RPCloud_CMA_User_Name = new PreferenceItem(PreferenceKey.RPCLOUD_CMA_USER_NAME, "");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_RPCloud_CMA_User_Name);
            }

            PreferenceItem item_RPCloud_CMA_Password = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.RPCLOUD_CMA_PASSWORD);

            if (item_RPCloud_CMA_Password == null)
            {
                item_RPCloud_CMA_Password = new PreferenceItem(PreferenceKey.RPCLOUD_CMA_PASSWORD, "");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_RPCloud_CMA_Password);
            }

            PreferenceItem item_SavePassword = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD);

            if (item_SavePassword == null)
            {
                item_SavePassword = new PreferenceItem(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD, "true");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_SavePassword);
            }

            PreferenceItem item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_MUSIC_MODE);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.ENABLE_MUSIC_MODE, "false");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }


            item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.MUSIC_MODE_DISABLE_AEC);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.MUSIC_MODE_DISABLE_AEC, "false");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }

            item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CLOSE_CAPTION);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.ENABLE_CLOSE_CAPTION, "true");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }

            item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_INDEX);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.SCENARIO_SELECTION_INDEX, "0");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }

            item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.SCENARIO_SELECTION_SHOWED);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.SCENARIO_SELECTION_SHOWED, "false");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }

            item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_SET_SAVE_PASSWORD);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.ENABLE_SET_SAVE_PASSWORD, "true");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }

            item_musicMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.H264_HIGH_SUPPORT);
            if (item_musicMode == null)
            {
                item_musicMode = new PreferenceItem(PreferenceKey.H264_HIGH_SUPPORT, "H264HighAuto");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_musicMode);
            }
            PreferenceItem item_h323User = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.H323_DISPLAYNAME);
            if (item_h323User == null)
            {
                item_h323User = new PreferenceItem(PreferenceKey.H323_DISPLAYNAME, "");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_h323User);
            }

            PreferenceItem item_videoFence = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_VIDEO_FENCE);
            if (item_videoFence == null)
            {
                item_videoFence = new PreferenceItem(PreferenceKey.ENABLE_VIDEO_FENCE, "false");
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(item_videoFence);
            }
          
            // Unlike the other keys, H323_DISPLAYNAME is overwritten on every launch with the
            // current Windows login name, whether or not it was just created.
            string pipeUserName = ModuleContext.Instance.CurrentWindowsLoginName;
            item_h323User.ChangeValueAndNotify(pipeUserName, null);

            // The validator runs after the explicit defaults, so keys created above already exist
            // when it checks them; its relative path relies on the working directory set in
            // TemporaryCheckFolderExist.
            PreferenceValidator validator = new PreferenceValidator(ModuleContext.Instance.UserPreferenceRetriever, ModuleContext.Instance.UserPrefereneStoreManager, @"./Resources/PreferenceInitialValue.xml");
            validator.Validate();

            // Returns true on every path; missing keys are filled in rather than reported as a
            // failure.
            return true;
        }
    }
}
