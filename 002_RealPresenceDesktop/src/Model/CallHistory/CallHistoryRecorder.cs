/*
 * Keeps one CallSessionRecorder per call session while the call manager's session collection is
 * watched between Start and Stop. When a session leaves the collection, its recorder is dropped
 * and CallHistoryChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace RealPresenceDesktop.Model.CallHistory
{
    internal static class CallHistoryRecorder
    {
        static List<CallSessionRecorder> _sessionRecorders = new List<CallSessionRecorder>();

        public static event EventHandler CallHistoryChanged;

        /// <summary>
        /// Each call adds another handler, so calling Start twice would create two recorders for
        /// every new session.
        /// </summary>
        public static void Start()
        {
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged += CallSessionChanged;
        }

        public static void Stop()
        {
            ModuleContext.Instance.CallManager.callSessions.CollectionChanged -= CallSessionChanged;
        }
        static void CallSessionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                // While App.CallCommand is set, the handler returns at once, so neither the
                // additions nor the removals in the same event are processed.
                if (App.CallCommand != null)
                    return;
                foreach (RealPresenceDesktop.Model.Call.ICallSession callSession in e.NewItems)
                {
                    _sessionRecorders.Add(new CallSessionRecorder(callSession));
                }
            }

            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                if (App.CallCommand != null)
                    return;
                foreach (RealPresenceDesktop.Model.Call.ICallSession callSession in e.OldItems)
                {
                    _sessionRecorders.RemoveAll((recorder) => recorder.CallSession == callSession);
                }

                if (CallHistoryChanged != null)
                {
                    // Raised with a null sender and null arguments, so listeners must not rely on
                    // either.
                    CallHistoryChanged(null, null);
                }
            }
        }
    }
}
