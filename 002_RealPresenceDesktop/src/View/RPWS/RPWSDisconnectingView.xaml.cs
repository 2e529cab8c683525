/*
 * Confirms hanging up a web meeting call and can undo the request. ShowForHangUp hides the content
 * panel, stops the call's video and hides the toolbar. The two hang-up buttons tell the web view
 * to leave or to end the meeting for everyone, then hang up the first call session. Cancel
 * restores the panel, restarts whichever streams had arrived and shows the toolbar again. All of
 * this works through static state in ViewUtils and relies on at least one call session existing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.View.RPWS
{
    /// <summary>
    /// Interaction logic for RPWSDisconnectingView.xaml
    /// </summary>
    public partial class RPWSDisconnectingView : UserControl
    {
        public RPWSDisconnectingView()
        {
            InitializeComponent();
        }


        private void btnHangUp_Click(object sender, RoutedEventArgs e)
        {
            // All three buttons are disabled before anything else, so a second click cannot repeat
            // the leave and hang-up.
            btnHangUp.IsEnabled = false;
            btnUnpair.IsEnabled = false;
            btnCancel.IsEnabled = false;
            ViewUtils._RpwsWebViewPanel.callback.DoLeave();

            // Only the first call session is hung up.
            ModuleContext.Instance.CallManager.callSessions[0].hangUp();
        }

        private void btnHangUpAll_Click(object sender, RoutedEventArgs e)
        {
            btnHangUp.IsEnabled = false;
            btnUnpair.IsEnabled = false;
            btnCancel.IsEnabled = false;
            // Differs from a plain hang-up only here: the web side is asked to end the meeting for
            // everyone rather than just leave.
            ViewUtils._RpwsWebViewPanel.callback.DoEndMeeting();

            ModuleContext.Instance.CallManager.callSessions[0].hangUp();
        }

        /// <summary>
        /// Shown instead of hanging up a connected web meeting call at once: the received content,
        /// the call's video and the toolbar make way for it until Cancel brings them back. End
        /// Meeting for All is offered only when the call command allows it.
        /// </summary>
        public void ShowForHangUp()
        {
            WPFWindow rootWindow = ViewUtils.WPFWindow();
            btnUnpair.Visibility = App.CallCommand.EndMeeting ? Visibility.Visible : Visibility.Collapsed;
            // When content is being received, the web panel and the preview window carry it, so
            // both are hidden behind this view.
            if (ViewUtils._isReceivingContent)
            {
                ViewUtils._RpwsWebViewPanel.Visibility = Visibility.Hidden;
                if (ViewUtils._ecsPreviewWindow != null)
                    ViewUtils._ecsPreviewWindow.HideAndStopAutoPin();
            }
            // Video is stopped only for calls that carry video, the same test Cancel uses to
            // restart it.
            if (!App.CallCommand.IsAudioOnly && !App.IsContentOnlyRpwsCall())
            {
                string terminalId = ModuleContext.Instance.CallManager.callSessions[0].terminalId;
                DeviceUtils.StopMPVideo(terminalId, "pip_video");
                DeviceUtils.StopMPVideo(terminalId, "remote_people");
                if (rootWindow.ViewModel.IsContentVideoArrived)
                    rootWindow.responseToContentVideoArrival(false);
            }
            rootWindow.talkingtoolbar.ViewModel.UIVisibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            WPFWindow rootWindow = ViewUtils.WPFWindow();
            // The view hides itself before restoring the call UI underneath.
            this.Visibility = Visibility.Hidden;

            if (ViewUtils._isReceivingContent)
            {
                // The web panel comes back only when _isIEVersionOK is set. If the sidebar has
                // taken it, it is removed there and added back to the video grid.
                if (ViewUtils._isIEVersionOK)
                {
                    if (!rootWindow.videoGridCell.Children.Contains(ViewUtils._RpwsWebViewPanel))
                    {
                        // remove widgetview then add it to videocanvas
                        rootWindow.siderBar.sideBarInCallView.RemoveWebView();
                        rootWindow.videoGridCell.Children.Add(ViewUtils._RpwsWebViewPanel);
                    }
                    ViewUtils._RpwsWebViewPanel.Visibility = Visibility.Visible;
                }

                if (!App.CallCommand.IsAudioOnly && !App.IsContentOnlyRpwsCall())
                {
                    ViewUtils._ecsPreviewWindow.ShowAndStartAutoPin();
                }
            }

            if (!App.CallCommand.IsAudioOnly && !App.IsContentOnlyRpwsCall())
            {
                // Falls back to an empty terminal id when no call session remains.
                string terminalId = ModuleContext.Instance.CallManager.callSessions.Count > 0 ? ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";

                // While content is received, video is drawn into the preview window's handle;
                // otherwise it goes to the main window.
                int handle = ViewUtils._isReceivingContent ? new System.Windows.Interop.WindowInteropHelper(ViewUtils._ecsPreviewWindow).Handle.ToInt32() : ViewUtils.MainWindowHandle;

                // Only streams that had already arrived are restarted.
                if (rootWindow.ViewModel.IsPipVideoArrived)
                    DeviceUtils.StartMPVideo(terminalId, "pip_video", handle,
                        0, 0, 1, 1);

                if (rootWindow.ViewModel.IsRemoteVideoArrived)
                    DeviceUtils.StartMPVideo(terminalId, "remote_people", handle,
                        0, 0, 1, 1);

                if (rootWindow.ViewModel.IsContentVideoArrived)
                    rootWindow.responseToContentVideoArrival(true);

                // mVideoState records which window now hosts the video, matching the handle chosen
                // above.
                if (ViewUtils._isReceivingContent)
                {
                    ViewUtils._ecsPreviewWindow.AdjustVideoPosition();
                    ViewUtils._ecsPreviewWindow.mVideoState = PreviewWindow.ECSVideoState.PreviewWindow;
                }
                else
                {
                    rootWindow.AdjustVideoPosition();
                    if(ViewUtils._ecsPreviewWindow!=null)
                        ViewUtils._ecsPreviewWindow.mVideoState = PreviewWindow.ECSVideoState.WPFWindow;
                }
            }

            rootWindow.talkingtoolbar.ViewModel.UIVisibility = Visibility.Visible;

        }
    }
}
