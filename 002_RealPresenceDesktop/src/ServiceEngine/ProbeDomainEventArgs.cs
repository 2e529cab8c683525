using System;

namespace RealPresenceDesktop.ServiceEngine
{
    /// <summary>
    /// Result of probing a sign-in domain, with the domain and remember-password values the
    /// server proposes (empty when not sent).
    /// </summary>
    public class ProbeDomainEventArgs : EventArgs
    {
        public ProbeDomainEventArgs(ProbeDomainStatus status, string defaultDomain, string rememberPassword)
        {
            Status = status;
            DefaultDomain = defaultDomain;
            RememberPassword = rememberPassword;
        }

        public ProbeDomainStatus Status
        {
            get;
            private set;
        }

        public string DefaultDomain
        {
            get;
            private set;
        }

        public string RememberPassword
        {
            get;
            private set;
        }
    }
}
