/*
 * Moves the local camera video between a preview panel inside these settings and the main window,
 * depending on the InPreviewMode flag. Once the control has loaded, it subscribes to its own
 * visibility changes and to PropertyChanged on the main window's view model. When the view model
 * reports InPreviewMode true, local video restarts on the preview host's handle; when it reports
 * false, video restarts on the main window handle. Becoming visible sets the window's
 * InPreviewMode to true if it is not already set and then shows the video, while hiding only hides
 * it. Choosing a device passes it to the view model and records it as the current video input.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.ViewModel.SideBarInCall;
using Application = System.Windows.Application;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// CameraSettings.xaml 的交互逻辑
    /// </summary>
    public partial class CameraSettings
    {
        public CameraSettings()
        {
            InitializeComponent();
            Loaded += CameraSettings_Loaded;
        }
        
        #region DataContext
        /// <summary>
        /// Returns null when DataContext is unset or is not a CameraSettingsViewModel.
        /// </summary>
        public CameraSettingsViewModel ViewModel
        {
            get { return DataContext as CameraSettingsViewModel; }
        }
        #endregion


        #region Event Handler
       
        private void CameraSettings_Loaded(object sender, RoutedEventArgs e)
        {
            registerEvents();
        }

        private void registerEvents()
        {
            IsVisibleChanged += CameraSettings_IsVisibleChanged;

            // Any source that changes the window view model's InPreviewMode ends up here, so the
            // video moves even when this control did not cause the change.
            ViewUtils.WPFWindow().ViewModel.PropertyChanged += WPFWindowViewModel_PropertyChanged;
        }

        void WPFWindowViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            WPFWindowViewModel viewModel = sender as WPFWindowViewModel;
            if (viewModel == null)
            {
                LogManager.Error("CameraSettings::WPFWindowViewModel_PropertyChanged viewModel is null.");
                return;
            }
            
            // Only InPreviewMode is acted on; every other property name falls to default and is
            // ignored.
            switch ( e.PropertyName ) {
                case "InPreviewMode":
                    responseToInPreviewMode(viewModel.InPreviewMode);
                    break;

                default:
                    break;
            }
        }

        private void moveCameraToPreviewPanel()
        {
            // Video is stopped before it is restarted on a different window handle, and
            // cameraPreview's handle becomes the new render target.
            DeviceUtils.StopLocalVideo();
            int handle = cameraPreview.Handle.ToInt32();

            double cameraPanelHeight = mainGrid.RowDefinitions[0].ActualHeight;
            // The width comes from the top grid row's actual height at 16:9. For example, a
            // 270-unit row gives a 480 x 270 size.
            double cameraPanelWidth = cameraPanelHeight * 16d / 9d;
            System.Windows.Size nativeSize = new System.Windows.Size(cameraPanelWidth, cameraPanelHeight);
            System.Windows.Size shellSize = new System.Windows.Size();

            // shellSize sets the border size, and the video rect is inset by 2 on every side. If
            // shellSize is 480 x 270, r is (2, 2, 476, 266).
            ViewUtils.ConvertCoordinatesEx(nativeSize, ref shellSize);
            cameraPreviewBorder.Width  = shellSize.Width;
            cameraPreviewBorder.Height = shellSize.Height;
            Rect r = new Rect(2, 2, shellSize.Width-4, shellSize.Height-4);
            
            // Video starts with a zero rectangle and is then moved into the inset rect before it
            // is shown.
            DeviceUtils.StartLocalVideo(handle, 0, 0, 0, 0);
            DeviceUtils.MoveLocalVideo(handle, r.X, r.Y, r.Width, r.Height);
            DeviceUtils.ShowLocalVideo();
        }

        private void moveCameraToMainWindow()
        {
            DeviceUtils.StopLocalVideo();

            int mainWindowHandle = ViewUtils.MainWindowHandle;
            // Video also starts here with a zero rectangle. AdjustVideoPosition on the main window
            // is what places it afterwards.
            DeviceUtils.StartLocalVideo(mainWindowHandle, 0, 0, 0, 0);
            DeviceUtils.ShowLocalVideo();
            
            WPFWindow window = ViewUtils.WPFWindow();
            window.AdjustVideoPosition();
        }

        private void responseToInPreviewMode(bool isPreviewMode)
        {
            LogManager.Debug("CameraSettings::responseToInPreviewMode -- isPreviewMode = {0}", isPreviewMode);
            if (isPreviewMode)
            {
                moveCameraToPreviewPanel();
            }
            else
            {
                moveCameraToMainWindow();
            }
        }

        void CameraSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible enters preview mode only if the window is not already in it, and
            // the video is shown either way. Becoming hidden hides the video but leaves
            // InPreviewMode unchanged.
            if (e.Property == IsVisibleProperty)
            {
                bool isVisible = (bool)e.NewValue;
                if (isVisible == true)
                {
                    if (ViewUtils.WPFWindow().InPreviewMode == true)
                    {
                        LogManager.Info("CameraSettings::CameraSettings_IsVisibleChanged -- we are already in preview mode, just set video visible.");
                    }
                    else
                    {
                        ViewUtils.WPFWindow().InPreviewMode = true;
                    }
                    DeviceUtils.ShowLocalVideo();
                }
                else
                {
                    DeviceUtils.HideLocalVideo();
                }
            }
        }

        void ComboBoxItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                // The clicked TextBlock's DataContext is the list item for the device. Any item
                // goes to the view model, but only a VideoInputDevice is stored below.
                object data = textBlock.DataContext;
                ViewModel.ChangeVideoInputDevice(data);
                // Keep record
                if (data != null && data is VideoInputDevice)
                {
                    ModuleContext.Instance.AVInputOutputManager.CurSelVideoInput = (VideoInputDevice)data;
                }
            }
        }

        #endregion

        private void WebcamSetting_Click(object sender, RoutedEventArgs e)
        {
            // The main window's native handle is read on the UI thread and handed to a new thread.
            // That thread opens the camera's advanced property dialog with the handle as its
            // parent, so this handler returns without waiting.
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            Thread t = new Thread(new ParameterizedThreadStart(showCameraPropertySetting));
            t.Start(hWnd);
        }

        private void showCameraPropertySetting(object args)
        {
            IntPtr hWnd = (IntPtr)args;
            IMediaControl mediaControl = MediaController.Instance();
            // The handle is narrowed to int for the media control call.
            mediaControl.PopupCameraPropertyAdvancedSetting(hWnd.ToInt32());
        }
    }
}
