/*
 * Lists the outcomes of probing a domain; PROBE_SUCCESS is fixed at zero and each failure follows
 * in order from one.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    public enum ProbeDomainStatus
    {
        PROBE_SUCCESS = 0,
        TIMOUT,
        NETWORK_ERROR,
        PEER_CERT_ERROR,
        SELF_CERT_ERROR,
        INVALID_CREDENTIAL,
        LICENSE_ERROR,
		INVALID_SERVER
    }
}
