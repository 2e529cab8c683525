/*
 * Cloud account settings panel that resizes itself to shell coordinates on load and checks the
 * entered credentials on demand. A check click passes the view model's account name and password
 * to CloudUtil.CheckPassword. It then shows a spinning activity icon in accountCheckResult. The
 * callback, marshalled to the image's dispatcher, replaces the spinner with a success or error
 * icon and removes the rotation transform. Any visibility change hides the result image, so an
 * earlier outcome is not shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.Setting;

namespace RealPresenceDesktop.View.Setting
{
    /// <summary>
    /// CloudSettingPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CloudSettingPanel : UserControl
    {
        public CloudSettingPanel() 
        {
            LogManager.Debug("CloudSettingPanel start!");
            InitializeComponent();
            this.IsVisibleChanged += CloudSettingPanel_IsVisibleChanged;
            this.Loaded += CloudSettingPanel_Loaded;
        }

        private void CloudSettingPanel_Loaded(object sender, RoutedEventArgs e)
        {
            setViewLayout();
        }

        private void setViewLayout()
        {
            WPFWindow wfw = ViewUtils.WPFWindow();

            // The actual size after layout is converted to shell coordinates and then fixed as
            // explicit Width and Height.
            System.Windows.Size nativeSize = new System.Windows.Size(this.ActualWidth, this.ActualHeight);
            System.Windows.Size shellSize = new System.Windows.Size();
            ViewUtils.ConvertCoordinatesEx(nativeSize, ref shellSize);
            
            this.Width = shellSize.Width;
            this.Height = shellSize.Height;
        }

        void CloudSettingPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            accountCheckResult.Visibility = Visibility.Hidden;
        }

        private void CheckAccountClicked(object sender, RoutedEventArgs e)
        {
            // This is a direct cast: a DataContext of any other non-null type throws
            // InvalidCastException.
            CloudSettingViewModel cloudsetting = (CloudSettingViewModel)DataContext;
            CloudUtil.CheckPassword(cloudsetting.CloudAccountName, cloudsetting.CloudAccountPassword, result =>
                {
                    // Image updates go through Dispatcher.Invoke, which lets the callback run on a
                    // non-UI thread.
                    accountCheckResult.Dispatcher.Invoke(new Action(() =>
                    {
                        ImageSourceConverter imgConv = new ImageSourceConverter();
                        // Only a boxed true counts as success. Null, false or any other value
                        // shows the error icon.
                        if(result!=null && true.Equals(result))
                        {
                            accountCheckResult.Source = imgConv.ConvertFromString("pack://application:,,,/Resources/Icons/ServerConnection/infopanel_ok_icon_40x40.png") as ImageSource;
                            // Clearing RenderTransform detaches the RotateTransform that carries
                            // the spinner animation, so the icon stops turning.
                            accountCheckResult.RenderTransform = null;
                        }
                        else
                        {
                            accountCheckResult.Source = imgConv.ConvertFromString("pack://application:,,,/Resources/Icons/ServerConnection/infopanel_error_icon_40x40.png") as ImageSource;
                            accountCheckResult.RenderTransform = null;
                        }
                    }));
                }, 500000);
            // The spinner is set up after the check has been started. It rotates 0 to 360 degrees
            // around the image centre every 500 ms, repeating until the callback removes the
            // transform.
            accountCheckResult.Visibility = Visibility.Visible;
            ImageSourceConverter imgc = new ImageSourceConverter();
            accountCheckResult.Source = imgc.ConvertFromString("pack://application:,,,/Resources/Icons/Statusbar/statusbar_activity_indicator.png") as ImageSource;
            RotateTransform sg = new RotateTransform();
            accountCheckResult.RenderTransform = sg;
            accountCheckResult.RenderTransformOrigin = new Point(0.5, 0.5);
            double duration = 500;
            RPDDoubleAnimation da = new RPDDoubleAnimation();
            da.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            da.From = 0;
            da.To = 360;
            da.RepeatBehavior = RepeatBehavior.Forever;
            sg.BeginAnimation(RotateTransform.AngleProperty, da);
        }
    }
}
