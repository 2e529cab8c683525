/*
 * Event data holding one message string for a network error, set only in the constructor and
 * read-only to subscribers.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine {
    internal class NetworkErrorEventArgs : EventArgs {
        public NetworkErrorEventArgs(string message) {
            Message = message;
        }

        private string mMessage;
        public string Message {
            get {
                return mMessage;
            }

            // Private, so the message cannot change after construction.
            private set {
                mMessage = value;
            }
        }
    }
}
