using System;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// Base of the settings panels' view models. A panel keeps its edits in memory; SaveAll writes
    /// them to the stored preferences and CancelSetting reloads them from there. Every edit calls
    /// NotifySettingChanged; SettingsViewModel listens to it to mark the settings as changed.
    /// </summary>
    public abstract class SettingPanelBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised on every NotifySettingChanged of this panel.
        /// </summary>
        public event EventHandler SettingChanged;

        public abstract void SaveAll();

        public abstract void CancelSetting();

        /// <summary>
        /// Tells the listeners of this panel that one of its values was edited.
        /// </summary>
        protected void NotifySettingChanged()
        {
            EventHandler handler = this.SettingChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
