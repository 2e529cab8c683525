namespace RealPresenceDesktop.Model.CMAIntegration
{
    /// <summary>
    /// Sign-in to the provisioning (management) server: the saved sign-in details, the server
    /// lookup from an e-mail address, and logging in and out.
    /// </summary>
    public interface ICMASigninAssistant
    {
        void Login(SigninInfo info);

        void Logout();

        bool IsSigninInfoCompleted(SigninInfo info);

        /// <summary>
        /// Looks the server up in the DNS service record of the e-mail domain; 0 means found.
        /// </summary>
        int ResolveCMAAddressByEmail(string emailAddress, out string resolvedAddress, out int port);

        SigninInfo CurrentSavedSigninInfo { get; }
    }
}
