/*
 * Holds one shared instance of each call-related WPF command, so every control bound through it
 * uses the same command object. The manager and each command are created lazily on first access to
 * their property and then reused. ParseDigitToAddress turns a bare web-call target into a SIP URI,
 * using the host from the current call command's dial string.
 */
namespace RealPresenceDesktop.ViewCommands {
    public class RPDCommandManager {
        /// <summary>
        /// Created by the Instance getter on first use; the private constructor leaves that getter
        /// as the only way to obtain a manager.
        /// </summary>
        private static RPDCommandManager instance;

        private RPDCommandManager() {
        }

        public static RPDCommandManager Instance {
            get {
                if (null == instance) {
                    instance = new RPDCommandManager();
                }
                return instance;
            }
        }

        private RPDCommandHangUp hangup;

        /// <summary>
        /// Each command getter follows this pattern: the command is built on first read and the
        /// same object is returned afterwards. Per-instance state, such as the lock taken by the
        /// mic mute command, is therefore shared by all callers.
        /// </summary>
        public RPDCommandHangUp HangUp {
            get {
                if (hangup == null) {
                    hangup = new RPDCommandHangUp();
                }
                return hangup;
            }
        }

        private RPDCommandAcceptIncomingCall acceptIncomingCall;

        public RPDCommandAcceptIncomingCall AcceptIncomingCall {
            get {
                if (acceptIncomingCall == null) {
                    acceptIncomingCall = new RPDCommandAcceptIncomingCall();
                }
                return acceptIncomingCall;
            }
        }

        private RPDCommandMakeCall makeCall;

        public RPDCommandMakeCall MakeCall {
            get {
                if (makeCall == null) {
                    makeCall = new RPDCommandMakeCall();
                }
                return makeCall;
            }
        }

        private RPDCommandMakeDualCall makeDualCall;

        public RPDCommandMakeDualCall MakeDualCall {
            get {
                if (makeDualCall == null) {
                    makeDualCall = new RPDCommandMakeDualCall();
                }
                return makeDualCall;
            }
        }

        private RPDCommandSendContent sendContent;

        public RPDCommandSendContent SendContent {
            get {
                if (sendContent == null) {
                    sendContent = new RPDCommandSendContent();
                }
                return sendContent;
            }
        }

        private RPDCommandVideoMute videoMute;

        public RPDCommandVideoMute VideoMute {
            get {
                if (videoMute == null) {
                    videoMute = new RPDCommandVideoMute();
                }
                return videoMute;
            }
        }

        private RPDCommandMicMute micMute;

        public RPDCommandMicMute MicMute {
            get {
                if (micMute == null) {
                    micMute = new RPDCommandMicMute();
                }
                return micMute;
            }
        }

        private RPDCommandSpeakerMute speakerMute;

        public RPDCommandSpeakerMute SpeakerMute {
            get {
                if (speakerMute == null) {
                    speakerMute = new RPDCommandSpeakerMute();
                }
                return speakerMute;
            }
        }

        private RPDCommandShowPip showPip;

        public RPDCommandShowPip ShowPIP
        {
            get
            {
                if (showPip == null)
                {
                    showPip = new RPDCommandShowPip();
                }
                return showPip;
            }
        }

        private RPDCommandShareApplication shareApplication;

        public RPDCommandShareApplication ShareApplication {
            get {
                if (shareApplication == null) {
                    shareApplication = new RPDCommandShareApplication();
                }
                return shareApplication;
            }
        }

        private RPDFakeCommandSendContent fakeSendContent;

        public RPDFakeCommandSendContent FakeSendContent {
            get {
                if (fakeSendContent == null) {
                    fakeSendContent = new RPDFakeCommandSendContent();
                }
                return fakeSendContent;
            }
        }

        /// <summary>
        /// Completes a web-call target given without a protocol into a SIP address: digits alone
        /// get the host of the call's SIP access point, so "1234" with the access point
        /// "sip:user@sbc.example" gives "sip:1234@sbc.example"; a target that already names a
        /// host only gets the "sip:" prefix.
        /// </summary>
        public string ParseDigitToAddress(string callTo) {
            // Null or empty input comes back as is, without a "sip:" prefix.
            if (string.IsNullOrEmpty(callTo)) {
                return callTo;
            }
            // Surrounding whitespace is dropped before the '@' test, so " 1234 " is handled as
            // "1234".
            string target = callTo.Trim();
            // A host is added only when the target has no '@' and App.CallCommand has access
            // points loaded; otherwise the target just gets the prefix.
            if (target.IndexOf('@') < 0 && App.CallCommand != null && App.CallCommand.AccessPoints != null) {
                string dialString = App.CallCommand.GetAvailableDialString();
                int at = string.IsNullOrEmpty(dialString) ? -1 : dialString.IndexOf('@');
                // Takes everything after the first '@' of the dial string. A dial string that is
                // empty, has no '@' or ends in '@' adds nothing, so "1234" becomes "sip:1234".
                if (at >= 0 && at < dialString.Length - 1) {
                    target = target + "@" + dialString.Substring(at + 1);
                }
            }
            return "sip:" + target;
        }

        private RPDCommandSendFECC sendFecc;

        /// <summary>
        /// Like the other command getters, this one never replaces the command once it has been
        /// created.
        /// </summary>
        public RPDCommandSendFECC SendFecc {
            get {
                if (sendFecc == null) {
                    sendFecc = new RPDCommandSendFECC();
                }
                return sendFecc;
            }
        }

    }

}
