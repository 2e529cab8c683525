/*
 * Exception carrying a ServiceErrorCode plus a copy of the message in ErrorMessage; the base
 * Exception.Message is never set and keeps its default text.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    internal class ServiceEngineException : Exception
    {
        public ServiceEngineException(ServiceErrorCode errorCode, string message)
        {
            ErrorCode = errorCode;
            ErrorMessage = message;
        }

        public ServiceErrorCode ErrorCode
        {
            get;

            private set;
        }

        public string ErrorMessage
        {
            get;

            private set;
        }
    }
}
