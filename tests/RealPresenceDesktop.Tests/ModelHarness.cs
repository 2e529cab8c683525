using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.PipelineAction;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// Starts the model as the program does: the managers in ModuleContext.Initialize's order,
    /// over the engines ServiceEngineFactory builds, then the database and preference stages of
    /// StartupManager's start-up pipeline. Initialize itself cannot run under Mono: its first line
    /// loads MediaController, whose interface names System.Windows.Window. The managers it builds
    /// for monitor inputs, statistics, updates, profiles, music mode and calendar are left out. One
    /// InterfaceStandIn stands in for the engine event dispatcher: the real one is a process-wide
    /// singleton the wire tests start and feed engine notifications to, which would reach these
    /// managers too. No native engine runs; the call-control stub talks to a LoopbackCallControl.
    /// </summary>
    internal static class ModelHarness
    {
        internal const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly Assembly Client = typeof(ModuleContext).Assembly;

        private static readonly object _lock = new object();
        private static object _factory;
        private static string _root;

        internal static InterfaceStandIn Events { get; private set; }

        internal static LoopbackCallControl CallControl { get; private set; }

        /// <summary>
        /// The client's data folder of the running test (database, log).
        /// </summary>
        internal static string DataFolder { get; private set; }

        /// <summary>
        /// A data folder of the test's own (another test class may have moved the database
        /// elsewhere since) and a model started in it.
        /// </summary>
        internal static void Start()
        {
            NewDataFolder();
            if (!Launch())
            {
                throw new InvalidOperationException("start-up failed in " + DataFolder);
            }
            // The contacts and chat tables are per user; start from the signed-out tables.
            DBManager.Instance.EnsureContactsTableForSpecificUser(string.Empty);
            DBManager.Instance.EnsureChatHistoryTableForSpecificUser(string.Empty);
        }

        internal static void NewDataFolder()
        {
            lock (_lock)
            {
                _root = Path.Combine(Path.GetTempPath(), "rpd-model-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _root);
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                // The folder check that opens the start-up pipeline makes the data folder.
                DataFolder = Path.Combine(_root, "RealPresence Desktop");
                Directory.CreateDirectory(DataFolder);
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
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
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
        /// One start of the program in the current data folder: new managers in ModuleContext's
        /// order, then the database and preference sequence (P2) of StartupManager's start-up
        /// pipeline; returns that sequence's result.
        /// </summary>
        internal static bool Launch()
        {
            if (_factory == null)
            {
                // PPCIPEngine's constructor hands its callbacks to the native PPCIPWin.dll, which
                // Mono cannot load: its one instance is made without it, so that the factory
                // builds every other engine as in the program.
                Type ppcip = Client.GetType("RealPresenceDesktop.ServiceEngine.PPCIPEngine", true);
                ppcip.GetField("_instance", AnyMember).SetValue(null, FormatterServices.GetUninitializedObject(ppcip));
                _factory = Static("RealPresenceDesktop.ServiceEngine.ServiceEngineFactory", "Instance");
                Events = new InterfaceStandIn(typeof(ICMAProvisionEventDispatcher), type => type.Name.EndsWith("EventDispatcher"));
                CallControl = new LoopbackCallControl();
            }
            CallControl.Connect(Static("RealPresenceDesktop.ServiceEngine.ServiceEngine", "Instance"));

            UserPreferenceManager userPreference = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            SetContext("_userPreferenceManager", userPreference);
            SetContext("_cmaSigninAssistant", new CMASigninAssistant(userPreference.PreferenceRetriever));
            CMAProvisionManager provision = new CMAProvisionManager((ICMAProvisionEngine)Invoke(_factory, "GetCMAProvisionEngine"), Events.As<ICMAProvisionEventDispatcher>(), userPreference.PreferenceRetriever);
            SetContext("_cmaConnectionManager", provision);
            object license = New("RealPresenceDesktop.Model.LicenseManage.LicenseManager", Invoke(_factory, "GetLicenseManageEngine"), Events.Proxy);
            SetContext("_licenseManager", license);
            PreferenceInflux influx = new PreferenceInflux(provision.ProvisionDataRetriever, userPreference.PreferenceRetriever, provision.CMAServerConnectionStatus, (RealPresenceDesktop.Model.LicenseManage.ILicenseManager)license);
            SetContext("_preferenceInflux", influx);
            object mediaEngine = Invoke(_factory, "GetMediaEngine");
            SetContext("_callManager", New("RealPresenceDesktop.Model.Call.CallManager", Events.Proxy, Events.Proxy, Invoke(_factory, "GetCallEngine"), mediaEngine));
            SetContext("_callServerConnectionMonitor", new CallServerConnectionMonitor(Path.Combine(DataFolder, "ProvisionData.xml"), influx.PreferenceInfluxRetriever));
            SetContext("_avInputOutputManager", New("RealPresenceDesktop.Model.MediaControl.AVInputOutputManager", mediaEngine, Events.Proxy, userPreference.PreferenceRetriever, userPreference.PreferenceStoreManager));
            SetContext("_placeCallAssistant", New("RealPresenceDesktop.Model.PlaceCallHelper.PlaceCallAssistant", influx.PreferenceInfluxRetriever));
            SetContext("_networkMonitor", New("RealPresenceDesktop.Model.Network.NetworkMonitor", Events.Proxy));
            SetContext("_XMPPManager", New("RealPresenceDesktop.Model.XMPP.XMPPManager", Invoke(_factory, "GetXMPPEngine"), Events.Proxy));
            SetContext("_LDAPManager", New("RealPresenceDesktop.Model.LDAP.LDAPManager", Invoke(_factory, "GetLDAPEngine"), Events.Proxy, Events.Proxy));
            SetContext("_ChatManager", New("RealPresenceDesktop.Model.Chator.ChatManager"));
            SetContext("_errManager", New("RealPresenceDesktop.Model.ErrorManager.ErrorManager"));
            SetContext("_cceManager", New("RealPresenceDesktop.Model.CCE.CCEManager", Invoke(_factory, "GetCCEEngine"), Events.Proxy));

            IPipelineStage launch = (IPipelineStage)Invoke(StartupManager.Instance(), "CreateStartupPipeline");
            IPipelineStage parallel = ((List<IPipelineStage>)Get(launch, "_subStages"))[1];
            return ((List<IPipelineStage>)Get(parallel, "_subStages"))[1].Do();
        }

        /// <summary>
        /// The call manager as a placed call finds it: post-start-up succeeded, on a network (the
        /// manually entered NAT address), the loopback call-control engine reset.
        /// </summary>
        internal static void ReadyToCall()
        {
            ModuleContext.Instance.PostStartupStatus = StartupStatus.Success;
            SetPreference(PreferenceKey.USE_NAT_CONFIG, "True");
            SetPreference(PreferenceKey.AUTO_DETECT_NAT_ADDRESS, "False");
            SetPreference(PreferenceKey.NAT_WAN_ADDRESS, "203.0.113.5");
            CallControl.Reset();
        }

        private static void SetContext(string field, object value)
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
