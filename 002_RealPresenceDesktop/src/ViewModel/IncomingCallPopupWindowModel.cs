/*
 * Supplies the texts and commands for the incoming-call popup. The constructor reads the current
 * call session from the main window's view model once, turns it into a remote name for
 * IncomingCallInfo and loads the prompt from the string resources. Answer and ignore are the
 * shared commands of RPDCommandManager.Instance rather than commands of this class.
 */
namespace RealPresenceDesktop.ViewModel
{
    using System.Windows;
    using System.Windows.Input;
    using RealPresenceDesktop.Model.Call;
    using RealPresenceDesktop.Utilities;
    using RealPresenceDesktop.View;
    using RealPresenceDesktop.ViewCommands;
    internal class IncomingCallPopupWindowModel : ViewModelBase
    {
        private string incomingCallPrompt;
        private string incomingCallInfo;

        public IncomingCallPopupWindowModel()
        {
            ICallSession currentCallSession = ViewUtils.WPFWindow().ViewModel.CurrentCallSession;
            string dialString = ViewUtils.RemoteNameFromCallSession(currentCallSession);

            incomingCallPrompt = StringUtils.GetString("RPD_INCOMING_POPUPWIN_PROMPT");
            incomingCallInfo = dialString;
        }

        public string IncomingCallPrompt
        {
            get
            {
                return this.incomingCallPrompt;
            }
            // Setters raise no change notification, so a bound view keeps the text read at
            // construction.
            set
            {
                this.incomingCallPrompt = value;
            }
        }

        public string IncomingCallInfo
        {
            get
            {
                return this.incomingCallInfo;
            }
            set
            {
                this.incomingCallInfo = value;
            }
        }

        public ICommand AcceptIncomingCall
        {
            get
            {
                return RPDCommandManager.Instance.AcceptIncomingCall;
            }
        }

        public ICommand HangUp
        {
            get
            {
                return RPDCommandManager.Instance.HangUp;
            }
        }

        /// <summary>
        /// Looked up from the string resources on every read.
        /// </summary>
        public string AnswerString
        {
            get
            {
                return StringUtils.GetString("RPD_CONN_ANSWER");
            }
        }

        public string IgnoreString
        {
            get
            {
                // The ignore label comes from the decline resource key.
                return StringUtils.GetString("RPD_CONN_DECLINE");
            }
        }
    }
}
