using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// Joins the model managers into ModuleContext the way ModuleContext.Initialize does, for the
    /// managers these tests use. Initialize itself cannot run under Mono: its first line loads
    /// MediaController, whose interface names System.Windows.Window, and ServiceEngineFactory
    /// starts the room-pairing engine (native PPCIPWin.dll). So the engines are built as the
    /// factory builds them, over the unstarted ServiceEngine (no native engine runs; its
    /// call-control stub talks to a LoopbackCallControl), and one InterfaceStandIn stands in for
    /// the engine event dispatcher: the real one is a process-wide singleton the wire tests start
    /// and feed engine notifications to, which would reach these managers too.
    /// </summary>
    internal static class ModelHarness
    {
        internal const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly Assembly Client = typeof(ModuleContext).Assembly;

        private static readonly object _lock = new object();
        private static bool _joined;
        private static string _root;

        internal static InterfaceStandIn Events { get; private set; }

        internal static object ServiceEngine { get; private set; }

        internal static object CallEngine { get; private set; }

        internal static object MediaEngine { get; private set; }

        internal static LoopbackCallControl CallControl { get; private set; }

        /// <summary>
        /// The client's data folder of the running test (database, log).
        /// </summary>
        internal static string DataFolder { get; private set; }

        /// <summary>
        /// Gives the test a database of its own (another test class may have moved the database
        /// elsewhere since) and makes sure the managers are joined.
        /// </summary>
        internal static void Start()
        {
            lock (_lock)
            {
                string dir = Path.Combine(Path.GetTempPath(), "rpd-model-" + Guid.NewGuid().ToString("N"));
                _root = dir;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                // The folder check that opens the start-up pipeline makes the data folder.
                DataFolder = Path.Combine(dir, "RealPresence Desktop");
                Directory.CreateDirectory(DataFolder);
                if (!DBManager.Instance.Initialize())
                {
                    throw new InvalidOperationException("database did not start in " + dir);
                }
                // The contacts and chat tables are per user; start from the signed-out tables.
                DBManager.Instance.EnsureContactsTableForSpecificUser(string.Empty);
                DBManager.Instance.EnsureChatHistoryTableForSpecificUser(string.Empty);
                if (!_joined)
                {
                    Join();
                    _joined = true;
                }
                CallControl.Connect(ServiceEngine);
            }
        }

        /// <summary>
        /// Leaves the process-wide client state as other test classes expect it: the per-user
        /// tables back to the signed-out ones (a provision result may have signed a user in), and
        /// the client's log closed, which stays open in the test's data folder otherwise (the next
        /// line logged opens it in the data folder current then); the test's folder is deleted.
        /// </summary>
        internal static void Finish()
        {
            ((SQLiteContactsTable)DBManager.Instance.ContactsTable).setLdapUserName(string.Empty);
            ((SQLiteChatHistoryTable)DBManager.Instance.ChatHistoryTable).setUserName(string.Empty);
            RealPresenceDesktop.Utilities.LogManager.Stop();
            lock (_lock)
            {
                if (_root != null && Directory.Exists(_root))
                {
                    try
                    {
                        Directory.Delete(_root, true);
                    }
                    catch (IOException)
                    {
                        // Left for the system's temp clean-up.
                    }
                }
                _root = null;
            }
        }

        /// <summary>
        /// The order of ModuleContext.Initialize, then the preference stages of the start-up
        /// pipeline (preferences from the database, defaults, provision defaults, influx).
        /// </summary>
        private static void Join()
        {
            Events = new InterfaceStandIn(typeof(ICMAProvisionEventDispatcher), type => type.Name.EndsWith("EventDispatcher"));
            ServiceEngine = Static("RealPresenceDesktop.ServiceEngine.ServiceEngine", "Instance");
            CallEngine = New("RealPresenceDesktop.ServiceEngine.CallEngine", ServiceEngine);
            MediaEngine = New("RealPresenceDesktop.ServiceEngine.MediaEngine", ServiceEngine);
            object provisionEngine = New("RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine.CMAProvisionEngine", ServiceEngine);
            object licenseEngine = New("RealPresenceDesktop.ServiceEngine.LicenseManageEngine", ServiceEngine);
            object ldapEngine = New("RealPresenceDesktop.ServiceEngine.LDAPEngine", ServiceEngine);
            object xmppEngine = Static("RealPresenceDesktop.ServiceEngine.XMPPEngine.XMPPClient", "getInstance");
            CallControl = new LoopbackCallControl();

            UserPreferenceManager userPreference = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            SetContext("_userPreferenceManager", userPreference);
            SetContext("_cmaSigninAssistant", new CMASigninAssistant(userPreference.PreferenceRetriever));
            CMAProvisionManager provision = new CMAProvisionManager((ICMAProvisionEngine)provisionEngine, Events.As<ICMAProvisionEventDispatcher>(), userPreference.PreferenceRetriever);
            SetContext("_cmaConnectionManager", provision);
            object license = New("RealPresenceDesktop.Model.LicenseManage.LicenseManager", licenseEngine, Events.Proxy);
            SetContext("_licenseManager", license);
            PreferenceInflux influx = new PreferenceInflux(provision.ProvisionDataRetriever, userPreference.PreferenceRetriever, provision.CMAServerConnectionStatus, (RealPresenceDesktop.Model.LicenseManage.ILicenseManager)license);
            SetContext("_preferenceInflux", influx);
            SetContext("_networkMonitor", New("RealPresenceDesktop.Model.Network.NetworkMonitor", Events.Proxy));
            SetContext("_XMPPManager", New("RealPresenceDesktop.Model.XMPP.XMPPManager", xmppEngine, Events.Proxy));
            SetContext("_LDAPManager", New("RealPresenceDesktop.Model.LDAP.LDAPManager", ldapEngine, Events.Proxy, Events.Proxy));
            SetContext("_ChatManager", New("RealPresenceDesktop.Model.Chator.ChatManager"));
            SetContext("_errManager", New("RealPresenceDesktop.Model.ErrorManager.ErrorManager"));

            // The preference stages of StartupManager's start-up pipeline, in its order.
            if (!ModuleContext.Instance.InitPreferenceFromDB())
            {
                throw new InvalidOperationException("preferences did not load");
            }
            RealPresenceDesktop.Model.Startup.StartupManager startup = RealPresenceDesktop.Model.Startup.StartupManager.Instance();
            if (!(bool)Invoke(startup, "ValidateUserPreference"))
            {
                throw new InvalidOperationException("preferences did not validate");
            }
            provision.InitialDefaultProvisionData();
            influx.Init();
        }

        /// <summary>
        /// A new call manager, call server monitor and place-call assistant in ModuleContext, as
        /// Initialize builds them, after the post-start-up pipeline succeeded, on a network (the
        /// manually entered NAT address), over the loopback call-control engine.
        /// CallManager's constructor cannot run: its field initializer reaches SmartPairingManager
        /// and so ServiceEngineFactory, which needs WPF and the native pairing engine. So its
        /// fields are set as the constructor sets them, with no room system paired (the handlers it
        /// adds for incoming calls and terminal notices are left out). Its handler of
        /// session status changes reaches the same factory, so it is taken off each session while
        /// the engine dials (the call manager's audio device, headset and face lighting updates).
        /// </summary>
        internal static void JoinCallManager()
        {
            Type type = Client.GetType("RealPresenceDesktop.Model.Call.CallManager", true);
            object callManager = FormatterServices.GetUninitializedObject(type);
            SetField(callManager, "_callSessions", new ObservableCollection<ICallSession>());
            SetField(callManager, "_callEventDispatcher", Events.Proxy);
            SetField(callManager, "_callEngine", CallEngine);
            SetField(callManager, "_mediaEventDispatcher", Events.Proxy);
            SetField(callManager, "_mediaEngine", MediaEngine);
            SetField(callManager, "_maxSessionNumber", 1);
            SetField(callManager, "_callSessionCollectionChangeLock", new object());
            Type pairing = Client.GetType("RealPresenceDesktop.Model.SmartPairing.ISmartPairingManager", true);
            SetField(callManager, "smartPairingMgr", new InterfaceStandIn(pairing, t => t == pairing).Proxy);
            ((ICallManager)callManager).Callbar = true;
            SetContext("_callManager", callManager);

            ISettingRetriever influx = ModuleContext.Instance.PreferenceInfluxRetriever;
            string provisionFile = Path.Combine(DataFolder, "ProvisionData.xml");
            SetContext("_callServerConnectionMonitor", new CallServerConnectionMonitor(provisionFile, influx));
            SetContext("_placeCallAssistant", New("RealPresenceDesktop.Model.PlaceCallHelper.PlaceCallAssistant", influx));

            ModuleContext.Instance.PostStartupStatus = StartupStatus.Success;
            SetPreference(PreferenceKey.USE_NAT_CONFIG, "True");
            SetPreference(PreferenceKey.AUTO_DETECT_NAT_ADDRESS, "False");
            SetPreference(PreferenceKey.NAT_WAN_ADDRESS, "203.0.113.5");

            CallControl.Reset();
            CallControl.OnRequest = request =>
            {
                if (request is DialTerminalReq)
                {
                    foreach (ICallSession session in ((ICallManager)callManager).callSessions)
                    {
                        FieldInfo handlersField = session.GetType().GetField("callStatusChanged", AnyMember);
                        Delegate handlers = (Delegate)handlersField.GetValue(session);
                        foreach (Delegate handler in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
                        {
                            if (handler.Target == callManager)
                            {
                                handlers = Delegate.Remove(handlers, handler);
                            }
                        }
                        handlersField.SetValue(session, handlers);
                    }
                }
            };
        }

        internal static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, AnyMember).SetValue(target, value);
        }

        internal static void SetContext(string field, object value)
        {
            typeof(ModuleContext).GetField(field, AnyMember).SetValue(ModuleContext.Instance, value);
        }

        internal static object New(string typeName, params object[] args)
        {
            // The default binder does not match an InterfaceStandIn to the parameter types, so the
            // constructor is picked by its number of parameters.
            foreach (ConstructorInfo constructor in Client.GetType(typeName, true).GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (constructor.GetParameters().Length == args.Length)
                {
                    try
                    {
                        return constructor.Invoke(args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
            }
            throw new MissingMethodException(typeName, ".ctor");
        }

        internal static object Static(string typeName, string member)
        {
            Type type = Client.GetType(typeName, true);
            PropertyInfo property = type.GetProperty(member, AnyMember);
            if (property != null)
            {
                return property.GetValue(null);
            }
            return type.GetMethod(member, AnyMember, null, Type.EmptyTypes, null).Invoke(null, null);
        }

        internal static object Get(object target, string member)
        {
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(member, AnyMember);
            if (property != null)
            {
                return property.GetValue(target);
            }
            return type.GetField(member, AnyMember).GetValue(target);
        }

        internal static object Invoke(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, AnyMember).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Raises a field-like event of a client object the way its own code does.
        /// </summary>
        internal static void RaiseEvent(object target, string eventName, object sender, EventArgs args)
        {
            Delegate handlers = (Delegate)target.GetType().GetField(eventName, AnyMember).GetValue(target);
            if (handlers != null)
            {
                handlers.DynamicInvoke(sender, args);
            }
        }

        /// <summary>
        /// A value of the management server's provision data, stored as ParseProvisionResult
        /// stores it. Without an activated licence the provision data is the first source of the
        /// settings the managers read (PreferenceInflux).
        /// </summary>
        internal static void Provision(PreferenceKey key, string value)
        {
            ModuleContext.Instance.CMAConnectionManager.ProvisionDataRetriever.GetPreferenceItem(key).ChangeValueAndNotify(value, null);
        }

        internal static void SetPreference(PreferenceKey key, string value)
        {
            PreferenceItem item = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(key);
            if (item == null)
            {
                ModuleContext.Instance.UserPrefereneStoreManager.AddPreferenceItem(new PreferenceItem(key, value));
            }
            else
            {
                item.ChangeValueAndNotify(value, null);
            }
        }
    }

    /// <summary>
    /// Stands in for an interface the tests cannot build the real object of: one object behind
    /// every interface the filter accepts (as ServiceEngineEventDispatcher is behind all the engine
    /// event dispatcher interfaces). It keeps the event handlers added to it, lets a test raise an
    /// event for one listener, and answers any other member with the type's default value.
    /// </summary>
    internal class InterfaceStandIn : RealProxy, IRemotingTypeInfo
    {
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();
        private readonly Func<Type, bool> _castable;

        public InterfaceStandIn(Type primary, Func<Type, bool> castable)
            : base(primary)
        {
            _castable = castable;
            Proxy = GetTransparentProxy();
        }

        public object Proxy { get; private set; }

        public T As<T>()
        {
            return (T)Proxy;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface && _castable(fromType);
        }

        /// <summary>
        /// Raises the event for the handlers of one listener only.
        /// </summary>
        public void RaiseTo(object listener, string eventName, object sender, EventArgs args)
        {
            Delegate handlers;
            lock (_handlers)
            {
                _handlers.TryGetValue(eventName, out handlers);
            }
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                if (handler.Target == listener)
                {
                    try
                    {
                        handler.DynamicInvoke(sender, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
            }
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            string name = call.MethodName;
            object result = null;
            lock (_handlers)
            {
                if (name.StartsWith("add_") || name.StartsWith("remove_"))
                {
                    string eventName = name.Substring(name.IndexOf('_') + 1);
                    Delegate current;
                    _handlers.TryGetValue(eventName, out current);
                    Delegate handler = (Delegate)call.Args[0];
                    _handlers[eventName] = name.StartsWith("add_") ? Delegate.Combine(current, handler) : Delegate.Remove(current, handler);
                }
                else
                {
                    Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                    if (returnType.IsValueType && returnType != typeof(void))
                    {
                        result = Activator.CreateInstance(returnType);
                    }
                }
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
