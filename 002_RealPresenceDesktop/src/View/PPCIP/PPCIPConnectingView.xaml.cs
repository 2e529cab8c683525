/*
 * Code-behind for the PPCIP connecting view. It binds a PPCIPConnectingViewModel and takes
 * keyboard focus each time the control becomes visible.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;

using RealPresenceDesktop.ViewModel.PPCIP;


namespace RealPresenceDesktop.View.PPCIP{
    public partial class PPCIPConnectingView : UserControl{
        
        public PPCIPConnectingView() {
            InitializeComponent();
            doBinding();
            registerEvents();
        }

        private void unregisterEvents()
        {
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(PPCIPConnectingView_IsVisibleChanged);
        }

        /// <summary>
        /// Focusable is set first because Focus() does nothing on a non-focusable element. Becoming
        /// hidden does not change focus.
        /// </summary>
        private void PPCIPConnectingView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.IsVisible)
            {
                this.Focusable = true;
                this.Focus();
            }
        }

        private void registerEvents()
        {
            // Unsubscribing first keeps repeat calls from attaching the handler twice.
            unregisterEvents();

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PPCIPConnectingView_IsVisibleChanged);
        }

        private void doBinding()
        {
            PPCIPConnectingViewModel viewModel = new PPCIPConnectingViewModel(this);
            this.DataContext = viewModel;

        }
      
        public PPCIPConnectingViewModel ViewModel
        {
            get { return this.DataContext as PPCIPConnectingViewModel; }
        }

    }
}
