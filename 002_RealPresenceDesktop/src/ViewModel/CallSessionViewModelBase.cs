/*
 * Base for view-models that follow call sessions. It subscribes to the call manager's session
 * collection, attaches a status handler to each session added and detaches it from each one
 * removed. It mirrors the latest status reported by any session into CallStatus. Incoming calls
 * are declined while the shared isInUpdating flag is set, and a closed status resets the
 * view-model to idle. Every status change makes WPF re-query command availability, which
 * re-evaluates commands such as RPDCommandMakeDualCall.
 */
using System;
using System.Collections.Specialized;

using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel
{
    public abstract class CallSessionViewModelBase : ViewModelBase
    {
        protected CallStatus callStatus = CallStatus.idle;

        /// <summary>
        /// Static, so one flag governs every derived view-model. While it is true, any session that
        /// reaches incomingCall is declined.
        /// </summary>
        public static bool isInUpdating = false;

        #region Methods

        //register events - voke in contrusctor
        protected virtual void registerEvents()
        {
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged += new NotifyCollectionChangedEventHandler(callSessions_CollectionChanged);
        }

        protected virtual void callSessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A session already in incomingCall when added is handled at once, because the handler
            // attached now would only see later changes.
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (Object item in e.NewItems)
                {
                    ICallSession callSession = (ICallSession) item;

                    // add event handlers for the events of viewmodel
                    callSession.callStatusChanged += callSession_callStatusChanged;

                    if (callSession.callStatus == CallStatus.incomingCall)
                    {
                        onCallStatusChanged(callSession);
                    }
                }
            }
            // Removed sessions are unsubscribed so that they no longer update this view-model.
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (Object item in e.OldItems)
                {
                    ICallSession callSession = (ICallSession) item;

                    // remove event handlers for the events of viewmodel
                    callSession.callStatusChanged -= callSession_callStatusChanged;
                }
            }
        }

        protected virtual void callSession_callStatusChanged(object sender, EventArgs e)
        {
            ICallSession callSession = sender as ICallSession;
            onCallStatusChanged(callSession);
        }

        /// <summary>
        /// CallStatus takes the status of whichever session reported last, not that of
        /// CurrentCallSession; with two sessions, the later event wins.
        /// </summary>
        protected virtual void onCallStatusChanged(ICallSession session)
        {
            CallStatus = session.callStatus;
            if (session.callStatus == CallStatus.incomingCall)
            {
                if (isInUpdating)
                {
                    LogManager.Debug("ConnectingViewModel::onCallStatusChanged updating is in progress, decline the incomming call");
                    session.declineCall();  //if incoming call when update is detected 
                }
            }
            // Closed is published first and then replaced by idle through resetViewModel, so
            // bindings see both values in turn.
            if (CallStatus == CallStatus.closed)
            {
                resetViewModel();
            }
            // Buttons bound to the call commands ask again whether they can run.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Derived classes can override this to clear more state; the base only returns CallStatus
        /// to idle.
        /// </summary>
        protected virtual void resetViewModel()
        {
            CallStatus = CallStatus.idle;
        }

        #endregion

        #region Proprities

        public CallStatus CallStatus
        {
            get
            {
                return callStatus;
            }
            set
            {
                if (callStatus != value)
                {
                    callStatus = value;
                    OnPropertyChanged("CallStatus");
                }
            }
        }

        public ICallSession CurrentCallSession
        {
            get
            {
                // The first session in the collection, or null when there are none.
                return ModuleContext.Instance.CallManager.callSessions.Count > 0 ? ModuleContext.Instance.CallManager.callSessions[0] : null;
            }
        }

        #endregion
    }
}
