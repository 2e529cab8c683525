using System;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// What the room password box reports: a submit with the typed password, or a cancel
    /// (IsSubmit false, empty password).
    /// </summary>
    public class PPCIPPasswdInputEventArgs : EventArgs
    {
        public bool IsSubmit { get; set; }

        public string Password { get; set; }
    }
}
