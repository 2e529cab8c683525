/*
 * Declares the two events through which provisioning results and software-update responses reach
 * subscribers, each with its own event-args type.
 */
using RealPresenceDesktop.XMLAPI.schema;
using System;
namespace RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine
{
    public interface ICMAProvisionEventDispatcher
    {
        event EventHandler<ProvisionResultEventArgs> ProvisionResultEvent;
        event EventHandler<SoftwareUpdateResponseEventArgs> SoftwareUpdateResponsReceived;

    }
}
