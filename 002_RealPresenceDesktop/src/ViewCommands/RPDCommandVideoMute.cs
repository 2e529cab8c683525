/*
 * Mutes or unmutes local video by writing the VIDEO_MUTE user preference, allowed while the first
 * call is ringing or connected and not audio-only. Before the call connects, Execute hands the
 * request to the talking toolbar instead. Once connected, each request gets its own thread, and
 * requests made while a write is running are queued. When that write ends, only the newest queued
 * request is started, so rapid toggles collapse to the last one. Notifications from the preference
 * item are relayed through this command's PreferenceItemChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;

namespace RealPresenceDesktop.ViewCommands
{
    public class RPDCommandVideoMute : ICommand
    {
        /// <summary>
        /// True from the moment a write thread is started until a write ends with nothing queued.
        /// It is tested and cleared under the _pendingThreads lock.
        /// </summary>
        private bool _threadRunning = false;
        /// <summary>
        /// Serialises the body of changePreferenceItem, so at most one preference write runs at a
        /// time.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// Unstarted threads and their parameters, kept at matching indexes in the two lists.
        /// </summary>
        private List<Thread> _pendingThreads = new List<Thread>();
        private List<object> _pendingParams = new List<object>();
        public event EventHandler<PreferenceValueChangedEventArgs> PreferenceItemChanged;

        public bool CanExecute(object parameter)
        {
            ObservableCollection<ICallSession> sessions = ModuleContext.Instance.CallManager.callSessions;
            bool ret = (sessions.Count != 0) && (sessions[0].callStatus == CallStatus.connected || sessions[0].callStatus == CallStatus.ringing) && !sessions[0].mediaSession.AudioOnlyFlag;
            return ret;
        }

        public void Execute(object parameter)
        {
            // Throws if the parameter is not a boxed bool. A parameter of false leads to the
            // preference value "true" in changePreferenceItem.
            bool videoMute = (bool)parameter;

            ObservableCollection<ICallSession> sessions = ModuleContext.Instance.CallManager.callSessions;            
            if (sessions.Count > 0)
            {
                if (sessions[0].callStatus != CallStatus.connected)
                {
                    // not connected yet, can't send mute command now
                    ViewUtils.WPFWindow().talkingtoolbar.PendingVideoMuteAction();
                    LogManager.Debug("mute video postponed.");
                }
                else
                {
                    // The thread is created for every connected request, but it is only started if
                    // no write is running; otherwise it waits in the queue.
                    Thread thread = new Thread(new ParameterizedThreadStart(changePreferenceItem));
                    // The flag and the queue are guarded by the queue lock, so a request either
                    // starts a write or is queued for the running one to pick up.
                    lock (_pendingThreads)
                    {
                        if (_threadRunning == false)
                        {
                            _threadRunning = true;
                            thread.Start(parameter);
                        }
                        else
                        {
                            _pendingThreads.Add(thread);
                            _pendingParams.Add(parameter);
                        }
                    }

                    LogManager.Debug("RPDCommandVideoMute::Execute - VideoMute({0})", (!videoMute).ToString());
                }
            }
        }

        private void changePreferenceItem(Object param)
        {
            lock (_lockObject)
            {
                // Already true when started from Execute or from the queue; setting it here keeps
                // it set for the whole write.
                _threadRunning = true;

                bool videoMute = (bool)param;
                PreferenceItem videoMutePreferenceItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.VIDEO_MUTE);
                // Inverts the parameter: false writes "true" and true writes "false".
                string value = (!videoMute) ? "true" : "false";
                // Subscribed only around ChangeValueAndNotify, so the notification raised by this
                // write is relayed through PreferenceItemChanged. Removing with a new delegate
                // instance works because delegate equality compares target and method.
                videoMutePreferenceItem.PreferenceItemChanged += new EventHandler<PreferenceValueChangedEventArgs>(preferenceItem_PreferenceItemChanged);
                videoMutePreferenceItem.ChangeValueAndNotify(value, null);

                LogManager.Debug("mute video executed.");
                videoMutePreferenceItem.PreferenceItemChanged -= new EventHandler<PreferenceValueChangedEventArgs>(preferenceItem_PreferenceItemChanged);

                lock (_pendingThreads)
                {
                    if (_pendingThreads.Count > 0)
                    {
                        // Starts only the newest queued request and drops the rest; with three
                        // queued toggles, only the third runs. _threadRunning stays true, and the
                        // new thread waits on _lockObject until this one returns.
                        _pendingThreads[_pendingThreads.Count - 1].Start(_pendingParams[_pendingParams.Count - 1]);
                        _pendingThreads.Clear();
                        _pendingParams.Clear();
                    }
                    else
                    {
                        // Cleared only when nothing is queued, so the next Execute starts its
                        // thread at once.
                        _threadRunning = false;
                    }
                }
            }
        }

        void preferenceItem_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            if (PreferenceItemChanged != null)
                PreferenceItemChanged(sender, e);
        }

        /// <summary>
        /// Lets outside code raise PreferenceItemChanged as if the preference item had reported a
        /// change.
        /// </summary>
        public void TriggerPreferenceItemChangedEvent(object sender, PreferenceValueChangedEventArgs e)
        {
            preferenceItem_PreferenceItemChanged(sender, e);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
