/*
 * Code-behind for the PPCIP password prompt. It binds a PPCIPInputPasswdBoxViewModel and encrypts
 * the typed password with AESCryptoUtil before handing it to the view model. OK submits the
 * password and Cancel asks the view model to cancel. The password field is cleared whenever the
 * control is hidden, so a reopened prompt starts empty.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View.PPCIP
{

    public partial class PPCIPInputPasswdBox : UserControl
    {
        public PPCIPInputPasswdBox()
        {
            InitializeComponent();

            // doBinding must run before registerEvents, which reaches the view model through
            // DataContext.
            doBinding();
            registerEvents();
        }


        private void doBinding()
        {
            PPCIPInputPasswdBoxViewModel viewModel = new PPCIPInputPasswdBoxViewModel(this);
            this.DataContext = viewModel;

        }

        private void unregisterEvents()
        {
            this.ViewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        private void registerEvents()
        {
            unregisterEvents();

            this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PPCIPInputPasswdBox_IsVisibleChanged);
        }

        private void PPCIPInputPasswdBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only Hidden clears the field. A change to Collapsed still raises IsVisibleChanged
            // but leaves the typed text in place.
            if (this.Visibility == Visibility.Hidden)
            {
                passwordField.Password = "";
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
               

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The plain-text password is encrypted before it leaves this control. Only the
            // encrypted string reaches SubmitInputWithPassword, matching the Decrypt call made
            // before PPCIP connects.
            String passwd = passwordField.Password;
            String encPasswd = RealPresenceDesktop.Utilities.AESCryptoUtil.Encrypt(passwd);
            this.ViewModel.SubmitInputWithPassword(encPasswd);

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CancelInput();
        }

        public PPCIPInputPasswdBoxViewModel ViewModel
        {
            get { return this.DataContext as PPCIPInputPasswdBoxViewModel; }
        }
    }
}
