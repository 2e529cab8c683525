/*
 * Carries one layout change as before-and-after pairs: a property name, a full-screen flag, a
 * picture-in-picture flag and the element in the central panel. It holds plain state with no
 * validation or notification of its own, so the code that raises the event must fill each Prev and
 * New pair for handlers to compare.
 */
using System.Windows;

namespace RealPresenceDesktop.ViewModel
{
    internal class LayoutPropertyChangedEventArgs : System.EventArgs
    {
        private string propertyName;
        /// <summary>
        /// The setter stores the value only when it differs, and nothing else happens on a change,
        /// so it behaves like a plain assignment and accepts null.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
            set
            {
                if (this.propertyName != value)
                {
                    this.propertyName = value;
                }
            }
        }

        /// <summary>
        /// Both flags default to false, so a pair left unset reads as not full screen before and
        /// after.
        /// </summary>
        private bool prevIsFullScreen;
        public bool PrevIsFullScreen
        {
            get
            {
                return this.prevIsFullScreen;
            }
            set
            {
                if (this.prevIsFullScreen != value)
                {
                    this.prevIsFullScreen = value;
                }
            }
        }

        private bool newIsFullScreen;
        public bool NewIsFullScreen
        {
            get
            {
                return this.newIsFullScreen;
            }
            set
            {
                if (this.newIsFullScreen != value)
                {
                    this.newIsFullScreen = value;
                }
            }
        }
        /// <summary>
        /// Same pattern as the full-screen pair, also defaulting to false on both sides.
        /// </summary>
        private bool prevIsShowPIP;
        public bool PrevIsShowPIP
        {
            get
            {
                return this.prevIsShowPIP;
            }
            set
            {
                if (this.prevIsShowPIP != value)
                {
                    this.prevIsShowPIP = value;
                }
            }
        }

        private bool newIsShowPIP;
        public bool NewIsShowPIP
        {
            get
            {
                return this.newIsShowPIP;
            }
            set
            {
                if (this.newIsShowPIP != value)
                {
                    this.newIsShowPIP = value;
                }
            }
        }

        private UIElement prevCentralPanel;
        public UIElement PrevCentralPanel
        {
            get
            {
                return this.prevCentralPanel;
            }
            set
            {
                // UIElement does not overload equality, so this compares references, and any
                // different instance, or null, is stored.
                if (this.prevCentralPanel != value)
                {
                    this.prevCentralPanel = value;
                }
            }
        }

        private UIElement newCentralPanel;
        public UIElement NewCentralPanel
        {
            get
            {
                return this.newCentralPanel;
            }
            set
            {
                if (this.newCentralPanel != value)
                {
                    this.newCentralPanel = value;
                }
            }
        }
    }
}
