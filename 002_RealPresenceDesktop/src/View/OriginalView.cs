/*
 * Lists four view identifiers; ChatView is zero and therefore the default.
 */
namespace RealPresenceDesktop.View
{
    public enum OriginalView
    {
        ChatView,
        LdapView,
        ContactDetailView,
        ChatSelectView
    }
}
