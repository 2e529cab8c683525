/*
 * Keeps seven independent flags, six for the pad's buttons and one for the pointer, all starting
 * false. Every property setter goes through Set, which raises PropertyChanged only when the value
 * really changes.
 */
using System;

namespace RealPresenceDesktop.ViewModel.SideBarInCall
{
    /// <summary>
    /// The far-end camera control pad: which of its buttons is held down (the pad's images follow
    /// it) and whether the pointer is over the pad. The camera moves are sent by the pad itself.
    /// </summary>
    public class SendFECCViewModel : ViewModelBase
    {
        private bool _isLeftButtonDown;
        private bool _isTopButtonDown;
        private bool _isRightButtonDown;
        private bool _isBottomButtonDown;
        private bool _isZoomInButtonDown;
        private bool _isZoomOutButtonDown;
        private bool _isMouseEnter;

        /// <summary>
        /// Takes the backing field by ref so one helper serves every property; assigning the same
        /// value again, such as true to a button already down, raises nothing.
        /// </summary>
        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        public bool IsLeftButtonDown
        {
            get { return _isLeftButtonDown; }
            // The name passed must match the property name exactly, or bindings on this property
            // will not refresh.
            set { Set(ref _isLeftButtonDown, value, "IsLeftButtonDown"); }
        }

        public bool IsTopButtonDown
        {
            get { return _isTopButtonDown; }
            set { Set(ref _isTopButtonDown, value, "IsTopButtonDown"); }
        }

        public bool IsRightButtonDown
        {
            get { return _isRightButtonDown; }
            set { Set(ref _isRightButtonDown, value, "IsRightButtonDown"); }
        }

        public bool IsBottomButtonDown
        {
            get { return _isBottomButtonDown; }
            set { Set(ref _isBottomButtonDown, value, "IsBottomButtonDown"); }
        }

        public bool IsZoomInButtonDown
        {
            get { return _isZoomInButtonDown; }
            set { Set(ref _isZoomInButtonDown, value, "IsZoomInButtonDown"); }
        }

        public bool IsZoomOutButtonDown
        {
            get { return _isZoomOutButtonDown; }
            set { Set(ref _isZoomOutButtonDown, value, "IsZoomOutButtonDown"); }
        }

        /// <summary>
        /// Tracks the pointer over the pad separately from the buttons; the button flags keep their
        /// values when this one changes.
        /// </summary>
        public bool IsMouseEnter
        {
            get { return _isMouseEnter; }
            set { Set(ref _isMouseEnter, value, "IsMouseEnter"); }
        }
    }
}
