/*
 * Keeps one shared notification state for content sharing and shows or hides the notification
 * window in response to content status events from the call control event dispatcher. The instance
 * is created lazily by GetContentNotificationViewModel under lockObj, and its constructor
 * subscribes to ContentStatusChanged, so the handler is attached once for the shared instance. In
 * the pending and receiving states, a reason of "remoteReject" or "networkError" sets a localized
 * message and shows the window, and any other reason clears the text and hides it. The two
 * properties raise change notifications only when their value really changes.
 */
using System.Text;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.ViewModel.CallStability
{
    /// <summary>
    /// ContentNotificationViewModel
    /// </summary>
    public class ContentNotificationViewModel : ViewModelBase
    {
        /// <summary>
        /// The shared instance, null until the first call to GetContentNotificationViewModel.
        /// </summary>
        private static ContentNotificationViewModel singleVM;

        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check under
        /// lockObj stops a second thread that also saw null from building another instance, which
        /// would also subscribe a second handler.
        /// </summary>
        public static ContentNotificationViewModel GetContentNotificationViewModel()
        {
            if (singleVM == null)
            {
                lock(lockObj)
                {
                    if (singleVM == null)
                    {
                        singleVM = new ContentNotificationViewModel();
                    }
                }
            }

            return singleVM;
        }

        /// <summary>
        /// These start as visible with "Content unavailable" and keep those values until a pending
        /// or receiving event changes them.
        /// </summary>
        private bool _notificationVisibility = true;
        private string _notificationText = "Content unavailable";

        /// <summary>
        /// Being protected, this can only be reached from this class or a subclass, so other code
        /// goes through the factory method.
        /// </summary>
        protected ContentNotificationViewModel()
        {
            ICallControlManagerEventDispatcher callServerEventDispatcher;
            callServerEventDispatcher = ServiceEngine.ServiceEngineFactory.Instance().GetCallControlManagerEventDispatcher();
            callServerEventDispatcher.ContentStatusChanged += CallServerEventDispatcher_ContentStatusChanged;
        }

        /// <summary>
        /// Handle content status changed event to display content status message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CallServerEventDispatcher_ContentStatusChanged(object sender, ContentStatusChangedEventArgs e)
        {
            // If there is no main window the event is dropped before any property changes, so the
            // text and visibility stay in step with the window.
            WPFWindow wpfWindow = ViewUtils.WPFWindow();

            if (wpfWindow == null)
            {
                return;
            }

            // A null event argument or missing status is ignored and leaves the current
            // notification as it is.
            if (e == null || e.ContentStatus == null)
            {                
                return;
            }

            switch (e.ContentStatus.contentStatus)
            {
                case ContentStatus.CONTENT_STATUS_PENDING:
                    // The reasons are compared by exact, case-sensitive string equality, so
                    // "RemoteReject" or null falls through to the hiding branch.
                    if (e.ContentStatus.reason == "remoteReject")
                    {
                        NotificationVisibility = true;
                        NotificationText = StringUtils.GetString("CONTENT_SHARING_REJECTED");
                        wpfWindow.ShowNotificationWindow();
                    }
                    else if (e.ContentStatus.reason == "networkError")
                    {
                        NotificationVisibility = true;
                        NotificationText = StringUtils.GetString("CONTENT_SHARING_FAILED");
                        wpfWindow.ShowNotificationWindow();
                    }
                    else
                    {
                        // Any other reason clears the message and hides the window, e.g. a pending
                        // status with no reason.
                        NotificationVisibility = false;
                        NotificationText = string.Empty;
                        wpfWindow.HideNotificationWindow();
                    }             
                    break;
                // Receiving uses the same three-way mapping on the reason as pending.
                case ContentStatus.CONTENT_STATUS_RECEIVING:
                    if (e.ContentStatus.reason == "remoteReject")
                    {
                        NotificationVisibility = true;
                        NotificationText = StringUtils.GetString("CONTENT_SHARING_REJECTED");
                        wpfWindow.ShowNotificationWindow();
                    }
                    else if (e.ContentStatus.reason == "networkError")
                    {
                        NotificationVisibility = true;
                        NotificationText = StringUtils.GetString("CONTENT_SHARING_FAILED");
                        wpfWindow.ShowNotificationWindow();
                    }
                    else
                    {
                        NotificationVisibility = false;
                        NotificationText = string.Empty;
                        wpfWindow.HideNotificationWindow();
                    }
                    break;
                // Sending and stopped change nothing, so whatever message was last shown or hidden
                // stays that way.
                case ContentStatus.CONTENT_STATUS_SENDING:                    
                    break;
                case ContentStatus.CONTENT_STATUS_STOPPED:                    
                    break;
            }
        }

        /// <summary>
        /// the notification visibility
        /// </summary>
        public bool NotificationVisibility
        {
            get
            {
                return _notificationVisibility;
            }
            set
            {
                // The property is set only on a real change, so writing the same value again
                // raises no PropertyChanged and bindings do not refresh.
                if (value != _notificationVisibility)
                {
                    _notificationVisibility = value;
                    OnPropertyChanged("NotificationVisibility");
                }                               
            }
        }

        /// <summary>
        /// the notification text
        /// </summary>
        public string NotificationText 
        {
            get
            {
                return _notificationText;
            }
            set
            {
                // For strings, != compares the text, so an equal string from another lookup raises
                // no notification.
                if (value != _notificationText)
                {
                    _notificationText = value;
                    OnPropertyChanged("NotificationText");
                }                
            }
        }

        /// <summary>
        /// This lock is a static field with an initializer, so it is set before any static method
        /// of the type runs.
        /// </summary>
        private static object lockObj = new object();

        
    }
}
