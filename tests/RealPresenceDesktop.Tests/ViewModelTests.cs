/*
 * Drives the dial pad, settings and sign-in view models against the live preference store that
 * ModelHarness.Start sets up, then checks the result in memory and by reloading from the database.
 * Each test shares one UserPreferenceManager taken from ModuleContext. Watch attaches notification
 * mediators to count change events, and Dispose releases them before the harness is torn down. Two
 * local stubs stand in for the sign-in engine and the server connection status. They let tests
 * record what a sign-in sends and push server answers into the pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using RealPresenceDesktop.Model.CMAIntegration;
using RealPresenceDesktop.Model.ErrorManager;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.View.Setting;
using RealPresenceDesktop.ViewModel.Setting;
using Xunit;

namespace RealPresenceDesktop.Tests
{
    /// <summary>
    /// The view models of the dial pad, the settings pages and the sign-in pages over the real
    /// preference store: ModuleContext's preference manager after start-up's database and
    /// preference stages (ModelHarness). What the store holds after an action is also read back
    /// from the database.
    /// </summary>
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// Cast from the retriever interface because the tests need item-level access
        /// (GetPreferenceItem, RemovePreferenceItem) that the pages also receive.
        /// </summary>
        private readonly UserPreferenceManager _store;
        /// <summary>
        /// Every mediator obtained through Watch is kept here so Dispose can hand each one back;
        /// otherwise they would stay registered after the test.
        /// </summary>
        private readonly List<PreferenceNotificationMediator> _watchers = new List<PreferenceNotificationMediator>();

        public ViewModelTests()
        {
            ModelHarness.Start();
            _store = (UserPreferenceManager)ModuleContext.Instance.UserPreferenceRetriever;
        }

        public void Dispose()
        {
            // Mediators are released before ModelHarness.Finish so none is still observing the
            // store when the harness shuts down.
            foreach (PreferenceNotificationMediator watcher in _watchers)
            {
                PreferenceNotificationMediatorManager.Instance.FinishUsingMediator(watcher);
            }
            ModelHarness.Finish();
        }

        #region Helpers

        /// <summary>
        /// Watches the keys the way the call-server monitor does; the counter goes up on each event.
        /// </summary>
        private int[] Watch(params PreferenceKey[] keys)
        {
            // A one-element array rather than an int: the lambda increments the shared element,
            // and the caller reads the live count through the returned reference.
            int[] count = new int[1];
            // One mediator per call, over only the given keys, so separate Watch calls count
            // independently. The dial pad test relies on this to show one toggle leaves the other
            // key's counter at zero.
            PreferenceNotificationMediator watcher = PreferenceNotificationMediatorManager.Instance.ObserveAmongSettings(new List<PreferenceKey>(keys), _store);
            watcher.SomePreferenceItemChanged += (s, e) => count[0]++;
            _watchers.Add(watcher);
            return count;
        }

        /// <summary>
        /// The value a restart would load from the database.
        /// </summary>
        private static string Reloaded(PreferenceKey key)
        {
            // A separate manager over the same database accessor, so its Init loads what was
            // actually persisted rather than the shared in-memory store.
            UserPreferenceManager fresh = new UserPreferenceManager(DBManager.Instance.PreferenceDbAccessor);
            // Asserting Init makes a failed load fail the test, instead of comparing against
            // whatever an uninitialised manager returns.
            Assert.True(fresh.Init());
            return fresh.GetPreferenceValue(key);
        }

        private void Set(PreferenceKey key, string value)
        {
            // Changes the item through the same call the pages use, so later reads and reloads see
            // it as a stored value.
            _store.GetPreferenceItem(key).ChangeValueAndNotify(value, null);
        }

        /// <summary>
        /// Stands for the provisioning engine behind the sign-in pages; records what reaches it.
        /// </summary>
        private class RecordingSigninAssistant : ICMASigninAssistant
        {
            /// <summary>
            /// Each SigninInfo that reaches Login is appended, so tests can assert that nothing was
            /// sent or that exactly one request was sent.
            /// </summary>
            public readonly List<SigninInfo> Logins = new List<SigninInfo>();

            public void Login(SigninInfo info)
            {
                Logins.Add(info);
            }

            public void Logout()
            {
            }

            public void SkipLogin()
            {
            }

            /// <summary>
            /// Always true, so any rejection of empty fields must come from the view model's own
            /// checks.
            /// </summary>
            public bool IsSigninInfoCompleted(SigninInfo info)
            {
                return true;
            }

            /// <summary>Only example.com has a provisioning server.</summary>
            public int ResolveCMAAddressByEmail(string emailAddress, out string resolvedAddress, out int port)
            {
                bool found = emailAddress.EndsWith("@example.com");
                resolvedAddress = found ? "cma.example.com" : string.Empty;
                port = found ? 443 : -1;
                return found ? 0 : -1;
            }

            public SigninInfo CurrentSavedSigninInfo
            {
                // Null means no saved sign-in exists for the page to start from.
                get { return null; }
            }

            public bool InitCMAServerConnection()
            {
                return true;
            }
        }

        private class CmaStatus : IServerConnectionStatusIndicator
        {
            public event EventHandler ConnectionStatusChanged;

            public ServerConnectionStatus Status { get; private set; }

            public string ServerAddress
            {
                get { return "cma.example.com"; }
            }

            public ErrorMessage ErrorMessage { get; private set; }

            /// <summary>
            /// Status and ErrorMessage are set before the event is raised so a handler reading them
            /// sees the new answer. A null error is passed through unchanged.
            /// </summary>
            public void Report(ServerConnectionStatus status, ErrorMessage error)
            {
                Status = status;
                ErrorMessage = error;
                ConnectionStatusChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region 1. Dial pad codes

        [Fact]
        public void DialPadCodesFlipTheirOwnStoredSettingAndTellItsWatcherOnce()
        {
            // The toggles run against the shared store, so each toggle is visible both in memory
            // and after a reload.
            DialPadPanelViewModel dialPad = new DialPadPanelViewModel(_store);
            int[] told = Watch(PreferenceKey.SUPPORT_SIMPLE_SDP);
            int[] toldMusic = Watch(PreferenceKey.ENABLE_MUSIC_MODE);

            // ToggleShortenSDP returns the new state. It notifies at once: the counter is 1
            // without any NotifyChanges call.
            Assert.True(dialPad.ToggleShortenSDP());
            Assert.Equal("True", _store.GetPreferenceValue(PreferenceKey.SUPPORT_SIMPLE_SDP));
            Assert.Equal("True", Reloaded(PreferenceKey.SUPPORT_SIMPLE_SDP));
            Assert.Equal(1, told[0]);

            // The second toggle turns it back off and notifies again, while the music-mode watcher
            // stays at zero.
            Assert.False(dialPad.ToggleShortenSDP());
            Assert.Equal("False", Reloaded(PreferenceKey.SUPPORT_SIMPLE_SDP));
            Assert.Equal(2, told[0]);
            Assert.Equal(0, toldMusic[0]);

            // The music-mode code flips music mode only.
            Assert.True(dialPad.ToggleMusicMode());
            Assert.Equal("True", Reloaded(PreferenceKey.ENABLE_MUSIC_MODE));
            Assert.Equal("False", Reloaded(PreferenceKey.SUPPORT_SIMPLE_SDP));
            Assert.Equal(1, toldMusic[0]);
            Assert.Equal(2, told[0]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("yes")]
        public void DialPadCodeTreatsAMissingOrUnreadableValueAsOff(string stored)
        {
            // With null, the item is removed outright. With "yes", a value that is not a boolean
            // string is stored.
            if (stored == null)
            {
                _store.RemovePreferenceItem(PreferenceKey.SUPPORT_SIMPLE_SDP);
            }
            else
            {
                Set(PreferenceKey.SUPPORT_SIMPLE_SDP, stored);
            }

            // Either starting point counts as off, so the toggle turns it on and stores "True".
            Assert.True(new DialPadPanelViewModel(_store).ToggleShortenSDP());

            Assert.Equal("True", _store.GetPreferenceValue(PreferenceKey.SUPPORT_SIMPLE_SDP));
            Assert.Equal("True", Reloaded(PreferenceKey.SUPPORT_SIMPLE_SDP));
        }

        #endregion

        #region 2. Settings save and cancel

        [Fact]
        public void H323PageSaveReachesTheStoreAndTellsTheWatcherOnce()
        {
            H323PanelViewModel h323 = new H323PanelViewModel(_store);
            int[] told = Watch(PreferenceKey.ENABLE_H323, PreferenceKey.GK_SERVER_REGISTRATION, PreferenceKey.GK_ADDRESS, PreferenceKey.H323_ENABLE_H460);

            // The address is given with surrounding spaces to show the save trims it.
            h323.UseGatekeeper = true;
            h323.GatekeeperAddress = " gk.example.com ";
            h323.EnableH460 = true;
            Assert.True(h323.CanSave());
            h323.SaveAll();
            // SaveAll writes the values but raises no events; the watcher count stays 0 until
            // NotifyChanges runs.
            Assert.Equal(0, told[0]);
            // What SettingsViewModel.SaveAll does after the pages have saved; a second call has
            // nothing more to tell.
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();
            // Four watched keys changed, yet the watcher is told once in total. The repeated call
            // adds nothing because the pending changes were already sent.
            PreferenceNotificationMediatorManager.Instance.NotifyChanges();

            Assert.Equal("True", _store.GetPreferenceValue(PreferenceKey.GK_SERVER_REGISTRATION));
            Assert.Equal("gk.example.com", Reloaded(PreferenceKey.GK_ADDRESS));
            // The H.460 switch is stored as "enabled", not as a boolean string.
            Assert.Equal("enabled", Reloaded(PreferenceKey.H323_ENABLE_H460));
            Assert.Equal("True", Reloaded(PreferenceKey.ENABLE_H323));
            Assert.Equal(1, told[0]);
        }

        [Fact]
        public void SipPageCancelRestoresTheStoredValues()
        {
            SipPanelViewModel sip = new SipPanelViewModel(_store);
            int edits = 0;
            // SettingChanged counts page edits, not store writes.
            sip.SettingChanged += (s, e) => edits++;

            sip.UseSipServer = true;
            sip.ProxyServer = "proxy.example.com";
            sip.UserName = "alice";
            sip.UserName = "alice";
            // Three, not four: assigning the same UserName twice raises SettingChanged only for
            // the first assignment.
            Assert.Equal(3, edits);

            // Cancel reloads the page from the store. The edits were never saved, so the fresh
            // folder's stored values come back and nothing reaches the database.
            sip.CancelSetting();

            Assert.False(sip.UseSipServer);
            Assert.Equal(string.Empty, sip.ProxyServer);
            Assert.Equal(string.Empty, sip.UserName);
            Assert.Equal(string.Empty, Reloaded(PreferenceKey.SIP_PROXY_SERVER));
            Assert.Equal("False", _store.GetPreferenceValue(PreferenceKey.SIP_SERVER_REGISTRATION));
        }

        #endregion

        #region 3. Sign-in: empty fields

        [Theory]
        [InlineData("", " ", "alice", "pw", "Enter the server address.")]
        [InlineData("", "cma.example.com", " ", "pw", "Enter your user name.")]
        [InlineData("", "cma.example.com", "alice", "", "Enter your password.")]
        public void EnterpriseSignInWithAnEmptyFieldSaysWhichAndSendsNothing(string email, string server, string user, string password, string message)
        {
            // Each data row leaves exactly one field blank or whitespace, with Email empty so the
            // server-address path is used. The expected message names that field.
            RecordingSigninAssistant engine = new RecordingSigninAssistant();
            SignInPanelViewModel signIn = new SignInPanelViewModel(_store, engine, new CmaStatus());
            signIn.Email = email;
            signIn.ServerAddress = server;
            signIn.UserName = user;
            signIn.Password = password;

            // A refused sign-in leaves the page out of the signing-in state and sends nothing to
            // the engine.
            Assert.False(signIn.SignIn());

            Assert.Equal(message, signIn.RegisteErrorMsg);
            Assert.True(signIn.IsRegisteErrorMsgVisible);
            Assert.False(signIn.IsSigningIn);
            Assert.Empty(engine.Logins);
            // ENABLE_CMA and the user name stay at their stored defaults, so a rejected attempt
            // writes nothing.
            Assert.Equal("False", Reloaded(PreferenceKey.ENABLE_CMA));
            Assert.Equal(string.Empty, Reloaded(PreferenceKey.CMA_USER_NAME));
        }

        #endregion

        #region 4. Rules and branches

        [Fact]
        public void EnterpriseSignInTakesTheServerFoundFromTheEmailAndNoAccountWithIntegratedLogin()
        {
            RecordingSigninAssistant engine = new RecordingSigninAssistant();
            SignInPanelViewModel signIn = new SignInPanelViewModel(_store, engine, new CmaStatus());
            int[] told = Watch(PreferenceKey.ENABLE_CMA);
            // The email carries surrounding spaces. The stub resolves the trimmed address to its
            // server, so the page sends no server address or account of its own.
            signIn.Email = " alice@example.com ";
            signIn.EnableIntegratedLogin = true;
            // The stage is set before SignIn so the page takes the server step.
            signIn.SetCurrentStage(SignInStage.ServerStatge);

            Assert.True(signIn.SignIn());

            // Assert.Single also proves the page sent exactly one login request.
            SigninInfo sent = Assert.Single(engine.Logins);
            Assert.Equal("alice@example.com", sent._email);
            Assert.Equal("cma.example.com", sent._serverAddress);
            Assert.True(sent._isIntegratedLogin);
            Assert.Equal(CMASignInMode.Enterprise, sent._signinMode);
            Assert.Equal("alice@example.com", Reloaded(PreferenceKey.CMA_EMAIL));
            Assert.Equal("True", Reloaded(PreferenceKey.CMA_INTEGRATED_LOGIN));
            Assert.Equal("True", Reloaded(PreferenceKey.ENABLE_CMA));
            // Saving ENABLE_CMA notifies its watcher once.
            Assert.Equal(1, told[0]);
            // The page stays in the signing-in state until a server answer arrives, and the
            // command is disabled meanwhile.
            Assert.True(signIn.IsSigningIn);
            Assert.False(signIn.SignInCommand.CanExecute(null));
        }

        [Fact]
        public void CloudSignInStoresTheAccountButNoUnsavedPassword()
        {
            RecordingSigninAssistant engine = new RecordingSigninAssistant();
            RPCloudSignInPanelViewModel signIn = new RPCloudSignInPanelViewModel(_store, engine, new CmaStatus());
            // The user name is trimmed on its way to the engine and the store.
            signIn.UserName = " bob ";
            signIn.Password = "secret";
            signIn.IsSavePassword = false;

            Assert.True(signIn.SignIn());

            SigninInfo sent = Assert.Single(engine.Logins);
            Assert.Equal("bob", sent._username);
            // The password still reaches the engine for this attempt. Because IsSavePassword is
            // false, the stored password stays empty.
            Assert.Equal("secret", sent._password);
            Assert.Equal(CMASignInMode.RPCloud, sent._signinMode);
            Assert.Equal("RPCloud", Reloaded(PreferenceKey.CMA_SIGN_IN_MODE));
            Assert.Equal("bob", Reloaded(PreferenceKey.RPCLOUD_CMA_USER_NAME));
            Assert.Equal("False", Reloaded(PreferenceKey.IS_SAVING_RPCLOUD_CMA_PASSWORD));
            Assert.Equal(string.Empty, Reloaded(PreferenceKey.RPCLOUD_CMA_PASSWORD));
        }

        [Theory]
        [InlineData("Wrong user name or password.", "Wrong user name or password.")]
        [InlineData(null, "Sign-in failed.")]
        public void SignInRefusedByTheServerShowsItsReason(string serverMessage, string shown)
        {
            CmaStatus status = new CmaStatus();
            RPCloudSignInPanelViewModel signIn = new RPCloudSignInPanelViewModel(_store, new RecordingSigninAssistant(), status);
            signIn.UserName = "bob";
            signIn.Password = "secret";
            signIn.IsSavePassword = false;
            // Signing in first puts the page in the signing-in state, so the following Report is
            // taken as the answer to it.
            Assert.True(signIn.SignIn());

            // A null ErrorMessage makes the page fall back to "Sign-in failed."; otherwise the
            // brief message is shown as given.
            status.Report(ServerConnectionStatus.Disconnected, serverMessage == null ? null : new ErrorMessage { BreifMessage = serverMessage });

            Assert.False(signIn.IsSigningIn);
            Assert.True(signIn.IsRegisteErrorMsgVisible);
            Assert.Equal(shown, signIn.RegisteErrorMsg);
        }

        [Fact]
        public void ServerAnswerWhileNotSigningInIsIgnored()
        {
            CmaStatus status = new CmaStatus();
            SignInPanelViewModel signIn = new SignInPanelViewModel(_store, new RecordingSigninAssistant(), status);

            // No sign-in is in progress, so the page ignores the disconnect and shows no message.
            status.Report(ServerConnectionStatus.Disconnected, new ErrorMessage { BreifMessage = "Connection lost." });

            Assert.False(signIn.IsRegisteErrorMsgVisible);
            Assert.Equal(string.Empty, signIn.RegisteErrorMsg);
        }

        [Theory]
        [InlineData(1023, 3230, false, "The UDP start port must be between 1024 and 65528.")]
        [InlineData(1024, 65528, true, "")]
        [InlineData(3230, 1000, false, "The TCP start port must be between 1024 and 65528.")]
        public void NatPortRangeMustLieBetween1024And65535(int udpStart, int tcpStart, bool valid, string message)
        {
            // Row one fails on a UDP start of 1023, one below the lower bound. Row two passes at
            // both bounds. Row three fails on a TCP start of 1000.
            NATSettingsViewModel nat = new NATSettingsViewModel(_store);

            nat.UdpStartPort = udpStart;
            nat.TcpStartPort = tcpStart;

            Assert.Equal(valid, nat.CanSave());
            Assert.Equal(message, nat.ErrorMsg);
        }

        [Fact]
        public void NatRangeKeepsItsStoredWidthAndABackwardRangeGetsTheDefault()
        {
            // The UDP range 5000–5010 is ten wide. The TCP range is backward, with its end below
            // its start.
            Set(PreferenceKey.CALL_UDP_START_PORT, "5000");
            Set(PreferenceKey.CALL_UDP_END_PORT, "5010");
            Set(PreferenceKey.CALL_TCP_START_PORT, "6000");
            Set(PreferenceKey.CALL_TCP_END_PORT, "5000");
            NATSettingsViewModel nat = new NATSettingsViewModel(_store);
            // The backward TCP range is replaced when the page loads. From a start of 6000, the
            // test expects an end of 6007.
            Assert.Equal(6007, nat.TcpEndPort);

            // Moving the UDP start to 7000 keeps the stored width of 10, so the end becomes 7010,
            // and SaveAll persists both.
            nat.UdpStartPort = 7000;
            nat.SaveAll();

            Assert.Equal(7010, nat.UdpEndPort);
            Assert.Equal("7000", Reloaded(PreferenceKey.CALL_UDP_START_PORT));
            Assert.Equal("7010", Reloaded(PreferenceKey.CALL_UDP_END_PORT));
            Assert.Equal("6007", Reloaded(PreferenceKey.CALL_TCP_END_PORT));
        }

        [Theory]
        [InlineData(true, true, "not an address", true)]
        [InlineData(true, false, "203.0.113.7", true)]
        [InlineData(true, false, "203.0.113", false)]
        [InlineData(true, false, "203.0.113.256", false)]
        [InlineData(true, false, "", false)]
        public void NatTypedWanAddressMustBeIPv4(bool useNat, bool autoDetect, string address, bool valid)
        {
            // With auto-detect on, the typed address is not checked, so "not an address" passes.
            // Otherwise it needs four parts, each within 0–255: three parts, 256 and empty all
            // fail.
            NATSettingsViewModel nat = new NATSettingsViewModel(_store);
            nat.UseNatConfig = useNat;
            nat.AutoDetectNatAddress = autoDetect;
            nat.NatWanAddress = address;

            Assert.Equal(valid, nat.CanSave());
            Assert.Equal(valid ? string.Empty : "The NAT public (WAN) address is not a valid IPv4 address.", nat.ErrorMsg);
        }

        [Theory]
        [InlineData(true, true, " ", false)]
        [InlineData(false, true, "", true)]
        public void GatekeeperRegistrationNeedsAnAddress(bool h323, bool useGatekeeper, string address, bool valid)
        {
            // A whitespace-only address counts as missing when the gatekeeper is used. With H.323
            // off, an empty address is accepted.
            H323PanelViewModel page = new H323PanelViewModel(_store);
            page.EnableH323Call = h323;
            page.UseGatekeeper = useGatekeeper;
            page.GatekeeperAddress = address;

            Assert.Equal(valid, page.CanSave());
        }

        [Theory]
        [InlineData("enabled", true)]
        [InlineData("True", true)]
        [InlineData("disabled", false)]
        public void H460IsReadFromTheEngineNamesOrABooleanAndSavedAsTheEngineName(string stored, bool enabled)
        {
            // Both the engine's "enabled" and the boolean "True" read as on; "disabled" reads as
            // off.
            Set(PreferenceKey.H323_ENABLE_H460, stored);

            H323PanelViewModel page = new H323PanelViewModel(_store);
            Assert.Equal(enabled, page.EnableH460);

            page.SaveAll();
            // Whatever form was read, the save writes the engine name.
            Assert.Equal(enabled ? "enabled" : "disabled", Reloaded(PreferenceKey.H323_ENABLE_H460));
        }

        [Theory]
        [InlineData(true, true, "", "", "alice", false)]
        [InlineData(true, true, "", "proxy.example.com", "alice", true)]
        [InlineData(true, true, "registrar.example.com", "", " ", false)]
        [InlineData(false, true, "", "", "", true)]
        public void SipRegistrationNeedsAServerAndAUser(bool sip, bool useServer, string registrar, string proxy, string user, bool valid)
        {
            // Registration needs a registrar or a proxy plus a non-blank user. With SIP off, empty
            // fields are accepted.
            SipPanelViewModel page = new SipPanelViewModel(_store);
            page.EnableSipCall = sip;
            page.UseSipServer = useServer;
            page.RegistrarServer = registrar;
            page.ProxyServer = proxy;
            page.UserName = user;

            Assert.Equal(valid, page.CanSave());
        }

        #endregion

        #region 5. General page

        [Fact]
        public void GeneralPageShowsTheDisplayNameItSaves()
        {
            Set(PreferenceKey.H323_DISPLAYNAME, "Room 12");
            Set(PreferenceKey.VIRTUAL_BUSINESS_CARD_NAME, "Ada Lovelace");
            // Its constructor loads the page too, and stops as LoadGeneralPage says: made without
            // it, with the store the constructor would keep.
            GeneralPanelViewModel general = (GeneralPanelViewModel)FormatterServices.GetUninitializedObject(typeof(GeneralPanelViewModel));
            // Only the private preference manager field is set by reflection, so the page reads
            // and writes the shared store.
            typeof(GeneralPanelViewModel).GetField("_preferenceManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(general, _store);

            LoadGeneralPage(general);
            Assert.Equal("Room 12", general.H323DisplayName);

            general.H323DisplayName = "Boardroom";
            general.SaveAll();
            // This typed value is never saved. The following load replaces it with the stored
            // "Boardroom", as Cancel would.
            general.H323DisplayName = "typed, then cancelled";
            LoadGeneralPage(general);
            Assert.Equal("Boardroom", general.H323DisplayName);
            Assert.Equal("Boardroom", Reloaded(PreferenceKey.H323_DISPLAYNAME));
            // Saving the display name leaves the separately stored card name unchanged.
            Assert.Equal("Ada Lovelace", Reloaded(PreferenceKey.VIRTUAL_BUSINESS_CARD_NAME));
        }

        /// <summary>
        /// The page's load as Cancel runs it. Here it stops where it hands music mode to the media
        /// controller, whose interface names WPF's Window; the display name is read before that.
        /// </summary>
        private static void LoadGeneralPage(GeneralPanelViewModel page)
        {
            try
            {
                // The display name has been read into the page before the TypeLoadException, so
                // the assertions after this load still see it.
                page.CancelSetting();
            }
            catch (TypeLoadException)
            {
            }
        }

        #endregion
    }
}
