/*
 * Relays closed-caption text from the shared ServiceEngineEventDispatcher to subscribers of
 * CloseCaptionReceivedFromService, passing the original sender and arguments on unchanged.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    class CloseCaptionEngine
    {
        private ServiceEngine _engine = null;
        public CloseCaptionEngine(ServiceEngine engine)
        {
            _engine = engine;
            // The relay is wired up in the constructor, so captions are forwarded from the moment
            // an instance exists.
            ServiceEngineEventDispatcher.Instance.CloseCaptionReceived += OnCloseCaptionReceived;
        }

        public event EventHandler<CloseCaptionEventArgs> CloseCaptionReceivedFromService;
        private void OnCloseCaptionReceived(object sender, CloseCaptionEventArgs e)
        {
            // With no subscribers, the null-conditional call turns an incoming caption into a
            // no-op.
            CloseCaptionReceivedFromService?.Invoke(sender, e);
        }
    }

    public class CloseCaptionEventArgs : EventArgs
    {
        public CloseCaptionEventArgs(string Text)
        {
            CCText = Text;
        }
        public string CCText { get; private set; }
    }
}
