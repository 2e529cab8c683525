using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.View.SideBarInCall
{
    /// <summary>
    /// The in-call keypad: each key pressed (on the pad or typed into dtmfKeys) is sent at once as
    /// a DTMF tone to the call, and written into dtmfKeys so the user sees what was sent. With no
    /// call of its own but a room system under control, the tones go to the room's call.
    /// </summary>
    public partial class SendDTMFView : UserControl
    {
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        public SendDTMFView()
        {
            InitializeComponent();
        }

        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            string key = button == null ? null : button.Content as string;
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            if (SendKey(key[0]))
            {
                dtmfKeys.AppendText(key);
                dtmfKeys.CaretIndex = dtmfKeys.Text.Length;
            }
            dtmfKeys.Focus();
        }

        /// <summary>
        /// Typed keys: 0-9, * and # are sent and shown; anything else is kept out of the box.
        /// </summary>
        private void dtmfKeys_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            foreach (char c in e.Text)
            {
                if (SendKey(c))
                {
                    dtmfKeys.AppendText(c.ToString());
                }
            }
            dtmfKeys.CaretIndex = dtmfKeys.Text.Length;
        }

        /// <summary>
        /// What was sent cannot be taken back, so deleting and the space bar do nothing.
        /// </summary>
        private void dtmfKeys_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sends one key; returns false for a character that is no DTMF key or when there is no
        /// call to send it to.
        /// </summary>
        private bool SendKey(char c)
        {
            DTMFKey key;
            if (!TryGetDTMFKey(c, out key))
            {
                return false;
            }

            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                ICallSession session = ModuleContext.Instance.CallManager.callSessions[0];
                LogManager.Debug("SendDTMFView::SendKey - {0} to the call", key);
                session.mediaSession.SendDTMF(key);
                return true;
            }

            if (smartPairingUIMgr.SmartPairingManager.RoomControl.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                LogManager.Debug("SendDTMFView::SendKey - {0} to the room system", c);
                smartPairingUIMgr.SmartPairingManager.RoomControl.sendDTMFCommand(c.ToString());
                return true;
            }

            LogManager.Warn("SendDTMFView::SendKey - no call to send {0} to", c);
            return false;
        }

        private static bool TryGetDTMFKey(char c, out DTMFKey key)
        {
            if (c >= '0' && c <= '9')
            {
                key = (DTMFKey)((int)DTMFKey.DTMF_0 + (c - '0'));
                return true;
            }
            if (c == '*')
            {
                key = DTMFKey.DTMF_STAR;
                return true;
            }
            if (c == '#')
            {
                key = DTMFKey.DTMF_POUND;
                return true;
            }
            key = DTMFKey.DTMF_0;
            return false;
        }
    }
}
