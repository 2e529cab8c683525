/*
 * Keeps face brightening, its demo mode and the video fence in the media engine in step with user
 * preferences across a call. A call session's status event drives onCallStatusChanged, which
 * records the status. On ringing, incoming or connected, it pushes the current preference values
 * as pipe-delimited command strings through SendUI2MPReq and subscribes to preference changes. On
 * disconnect it unsubscribes and turns both face brightening and video fence off. The change
 * handlers forward new values only while the recorded status is connected. Demo mode is set at
 * call start, has no change handler and is not reset on disconnect.
 */
using System;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Call;

namespace RealPresenceDesktop.ServiceEngine
{
    class FaceLightenEngine
    {
        private IMediaEngine _mediaEngine = null;
        /// <summary>
        /// Holds the enum's default value until the first status event from a call session arrives.
        /// </summary>
        private CallStatus _callStatus;
        public FaceLightenEngine(IMediaEngine engine)
        {
            _mediaEngine = engine;
        }
        /// <summary>
        /// A preference change is acted on only while a call is connected; in any other state it
        /// is ignored, and the next call applies it when it starts.
        /// </summary>
        private void item_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            if (_callStatus == CallStatus.connected)
            {
                string enableString = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_AUTO_FACE_BRIGHTEN);
                // Boolean.Parse accepts only "true" or "false" (case-insensitive, surrounding
                // whitespace allowed), throws FormatException for other text and
                // ArgumentNullException for null.
                bool enable = Boolean.Parse(enableString);
                EnableFaceLighten(enable);
            }
        }
        private void itemVF_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            if (_callStatus == CallStatus.connected)
            {
                string enableString = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_VIDEO_FENCE);
                bool enable = Boolean.Parse(enableString);
                EnableVideoFence(enable);
            }
        }
        public void onCallStatusChanged (object sender, EventArgs e)
        {
            // If the sender is not an ICallSession, item is null: the recorded status is kept and
            // neither branch below runs, though both preference items are still fetched.
            ICallSession item = sender as ICallSession;
            if (item != null)
            {
                _callStatus = item.callStatus;
            }
            PreferenceItem preference = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_AUTO_FACE_BRIGHTEN);
            PreferenceItem preferenceVF = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.ENABLE_VIDEO_FENCE);
            // A call typically raises this twice, for example ringing and then connected, and both
            // pass this test, so the setup below can run more than once per call.
            if (item != null && (item.callStatus == CallStatus.ringing || item.callStatus == CallStatus.incomingCall || item.callStatus == CallStatus.connected))
            {
                // Removing the handler before adding it leaves exactly one subscription however
                // many times this branch runs, so a change is not sent twice.
                preference.PreferenceItemChanged -= item_PreferenceItemChanged;
                preference.PreferenceItemChanged += item_PreferenceItemChanged;
                string enableString = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_AUTO_FACE_BRIGHTEN);
                bool enable = Boolean.Parse(enableString);

                string enableDemoString = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_FACE_BRIGHTEN_DEMOMODE);
                bool enableDemo = Boolean.Parse(enableDemoString);

                // set preferred value according to config 
                EnableFaceLighten(enable);
                EnableFaceLightenDemoMode(enableDemo);

                preferenceVF.PreferenceItemChanged -= itemVF_PreferenceItemChanged;
                preferenceVF.PreferenceItemChanged += itemVF_PreferenceItemChanged;
                string enableStringVF = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_VIDEO_FENCE);
                bool enableVF = Boolean.Parse(enableStringVF);

                EnableVideoFence(enableVF);
            } 
            else if (item != null && item.callStatus == CallStatus.disconnected)
            {
                // unsubscribe from preference changed event
                preference.PreferenceItemChanged -= item_PreferenceItemChanged;
                // disable facelighten  on call disconnect
                EnableFaceLighten(false);

                // Any status other than the four tested leaves subscriptions and media settings as
                // they are.
                preferenceVF.PreferenceItemChanged -= itemVF_PreferenceItemChanged;
                EnableVideoFence(false);
            }
        }
        public void EnableFaceLighten(bool enable)
        {
            // bool.ToString gives "True" or "False", so ToLower is needed; for example, true
            // becomes "FaceLighten|EnableFaceLighten|true".
            string cmd = "FaceLighten|EnableFaceLighten|" + enable.ToString().ToLower();
            _mediaEngine.SendUI2MPReq(cmd);
        }
        
        public void EnableVideoFence(bool enable)
        {
            // Same command format with a different module and action, for example
            // "VideoFence|EnableVideoFence|false".
            string cmd = "VideoFence|EnableVideoFence|" + enable.ToString().ToLower();
            _mediaEngine.SendUI2MPReq(cmd);
        }
        public void EnableFaceLightenDemoMode(bool enable)
        {
            string cmd = "FaceLighten|EnableDemoMode|" + enable.ToString().ToLower();
            _mediaEngine.SendUI2MPReq(cmd);
        }
    }
}
