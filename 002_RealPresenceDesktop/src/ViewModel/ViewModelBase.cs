using System;
using System.ComponentModel;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the named property on the caller's
    /// thread. Holds no WPF type, so the view models can be used without a window.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bindings that the named property changed; an empty or null name means every
        /// property changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
