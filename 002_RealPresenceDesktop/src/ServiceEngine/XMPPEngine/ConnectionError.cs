namespace RealPresenceDesktop.ServiceEngine.XMPPEngine
{
    /// <summary>
    /// The order must match the native library's error codes, since values are passed as ints; new
    /// ones go only at the end.
    /// </summary>
    public enum ConnectionError
    {
        ConnNoError = 0,            /**< No error, connected. */
        ConnStreamError,            /**< A stream error occured. The stream has been closed. Use ClientBase::streamError() to find out what went wrong. */
        ConnStreamVersionError,     /**< The incoming stream's version is not supported */
        ConnStreamClosed,           /**< The stream has been closed (by the server). */
        ConnProxyAuthRequired,      /**< The HTTP/SOCKS5 proxy requires authentication. */
        ConnProxyAuthFailed,        /**< HTTP/SOCKS5 proxy authentication failed. */
        ConnProxyNoSupportedAuth,   /**< The HTTP/SOCKS5 proxy requires an unsupported auth mechanism. */
        ConnIoError,                /**< An I/O error occured. */
        ConnParseError,             /**< An XML parse error occured. */
        ConnConnectionRefused,      /**< The connection was refused by the server (on the socket level). */
        ConnDnsError,               /**< Resolving the server's hostname failed. */
        ConnOutOfMemory,            /**< Out of memory. Fatal. */
        ConnNoSupportedAuth,        /**< The authentication failed because the remote server does not support any of the available authentication methods. ClientBase::availableAuthMethods() returns a list of methods the server supports. */
        ConnTlsFailed,              /**< The server's certificate could not be verified or the TLS handshake did not complete successfully. */
        ConnCompressionFailed,      /**< Negotiating/initializing compression failed. */
        ConnAuthenticationFailed,   /**< Authentication failed. Username/password wrong or account does not exist. Use AuthError() to find out the exact error reason returned by the server. */
        /// <summary>
        /// Has no native doc comment; it means the user closed the link.
        /// </summary>
        ConnUserDisconnected,
        ConnNotConnected,           /**< There is no active connection. */
        /// <summary>
        /// The last four are used by the UI only and are not native codes.
        /// </summary>
        ConnSessionCreateFailed,    /**< async session create failed, used in UI */ 
        ConnResourceBindFailed,      /** async session resource bind failed, used in UI. */
        SystemShutdown,                       /** Since user logout. */
        UserConfilict                         /**Since user confilicted**/
    }
}
