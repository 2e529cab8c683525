/*
 * Re-raises the dispatcher's YouAreMuted notifications through its own event and sends three
 * on/off settings to the media engine as pipe-separated text messages.
 */
using System;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ServiceEngine
{
    class UrMutedEngine
    {
        IMediaEngine _mediaEngine;
        public event EventHandler<YouAreMutedChangedEventArgs> YouAreMutedStatusChanged;

        public UrMutedEngine(IMediaEngine engine)
        {
            _mediaEngine = engine;
            ServiceEngineEventDispatcher.Instance.YouAreMutedNotifyRecieved += OnYouAreMutedNotifyRecieved;
        }

        private void OnYouAreMutedNotifyRecieved(object sender, YouAreMutedChangedEventArgs e)
        {
            // Passes the dispatcher's sender and arguments through unchanged; nothing is raised
            // when no one has subscribed.
            if (YouAreMutedStatusChanged != null)
                YouAreMutedStatusChanged(sender, e);
        }

        public void EnableYouAreMutedCheck(bool enable)
        {
            // bool.ToString gives True or False, which is lowered here, so
            // EnableYouAreMutedCheck(true) sends YouAreMuted|EnableCheck|true.
            string enableMessage = "YouAreMuted|EnableCheck|" + enable.ToString().ToLower();
            _mediaEngine.SendUI2MPReq(enableMessage);
        }

        public void EnableYouAreMutedFaceDetect(bool enable)
        {
            string enableMessage = "YouAreMuted|EnableFaceDetect|" + enable.ToString().ToLower();
            _mediaEngine.SendUI2MPReq(enableMessage);
        }

        public void IgnoreUrMutedInCurrentMute(bool ignore)
        {
            // Same three-field format, with IgnoreInCurrentMute as the second field.
            string enableMessage = "YouAreMuted|IgnoreInCurrentMute|" + ignore.ToString().ToLower();
            _mediaEngine.SendUI2MPReq(enableMessage);
        }
    }
}
