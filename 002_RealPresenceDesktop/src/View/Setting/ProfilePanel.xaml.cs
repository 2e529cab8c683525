using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.View.Setting
{
    public partial class ProfilePanel : System.Windows.Controls.UserControl
    {
        /**
           Description: the diameter of circle in the center of the normal photo
         **/
        public const int CENTER_CIRCLE_DIAMETER = 168;

        /**
           Description: the diameter of circle in the right bottom of the normal photo
         **/
        public const int RIGHT_BOTTOM_CIRCLE_DIAMETER = 52;

        /**
           Description: the radius of circle in the center of the normal photo
         **/
        private const int CENTER_CIRCLE_RADIUS = 84;

        /**
            Description: single step of zoom
         **/
        private const double ZOOM_STEP = 0.02;

        /**
           Description: the size of original photo will be accepted
         **/
        private const int ORIGINAL_PICTURE_MIN_SIZE = 240;

        /**
           Description: the title of Dratavia RealPresence Desktop(for message title)
         **/
        private const string DRATAVIA_RPD_TITLE = "Dratavia RealPresence Desktop";

        /**
           Description: the max size of default photo
         **/
        private const long PHOTO_MAX_SIZE = 15000000;

        /// <summary>
        /// Description: the delegate of working status has been changed
        /// </summary>
        public delegate void WorkStatusChangedEventHandler(object sender, WorkStatusChangedEventArgs args);

        /// <summary>
        /// Description: the delegate of working status has been changed
        /// </summary>
        public event WorkStatusChangedEventHandler WorkStatusChangedEvent;

        /// <summary>
        /// Description: whether the mouse left button is down
        /// </summary>
        private Boolean isMouseLeftButtonDown;

        /// <summary>
        /// Description: the position of mouse point when the user preview the editing photo
        /// </summary>
        private Point previousMousePoint;

        /// <summary>
        /// Description: the status of panel 
        /// </summary>
        private ProfileWorkingStatus currentWorkingStatus;

        /// <summary>
        /// Description: the status of panel 
        /// </summary>
        private ProfileWorkingStatus CurrentWorkingStatus
        {
            get
            {
                return currentWorkingStatus;
            }
            set
            {
                currentWorkingStatus = value;
                // Every assignment, including assigning the same value, updates visibility and
                // raises WorkStatusChangedEvent. The constructor sets the backing field directly,
                // so no event is raised during construction.
                WorkingStatusChanged();
            }
        }

        /// <summary>
        /// Description: construct the object of ProfilePanel
        /// </summary>
        public ProfilePanel()
        {
            LogManager.Debug("ProfilePanel start!");

            InitializeComponent();

            this.isMouseLeftButtonDown = false;
            this.previousMousePoint = new Point(0, 0);

            this.currentWorkingStatus = ProfileWorkingStatus.Normal;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.ProfilePanel_IsVisibleChanged);

            this.Loaded += new RoutedEventHandler(ProfilePanel_Loaded);
        }

        private void ProfilePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The business card is pushed only when the entrance mode preference is not "1". The
            // video mute photo is always pushed.
            if (ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() != "1")
            {
                //update business card
                (this.DataContext as ProfilePanelViewModel).SetBusinessCardToMP();
            }

            //update video mute photo
            (this.DataContext as ProfilePanelViewModel).SetVideoMutePhotoToMP();
        }


        /// <summary>
        /// Description: change the visible do some reset operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProfilePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the panel while editing discards the edit, just as Cancel does.
            if (!(Boolean)e.NewValue)
            {
                // cancel edit photo operation
                if (this.CurrentWorkingStatus.Equals(ProfileWorkingStatus.Editting))
                {
                    this.profileCancel_Click(this, null);
                }
            }
        }

        /// <summary>
        /// Description: select a photo
        /// </summary>
        /// <param name="sender">the user head photo</param>
        /// <param name="e">mouse event, including the point position in the photo</param>
        private void userHeadPicture_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this.userHeadPicture);
            if (IsInCenterCircle(position))
            {
                SetEditingPhoto();
            }
        }

        /// <summary>
        /// Description: select a photo
        /// </summary>
        /// <param name="sender">the user head photo</param>
        /// <param name="e">mouse event, including the point position in the mask</param>
        private void resetPicture_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this.resetPicture);
            // The badge circle is tested first. Both hits open the same picker.
            if (IsInRightBottomCircle(position))
            {
                SetEditingPhoto();
            }
            else if (IsInCenterCircle(position))
            {
                SetEditingPhoto();
            }
        }

        /// <summary>
        /// Description: set editing photo to new td photo
        /// </summary>
        private void SetEditingPhoto()
        {
            // Only a path that passed the checks moves the panel into the editing state.
            string newEditingPhoto = GetUserSelectedPhoto();
            if (String.IsNullOrEmpty(newEditingPhoto) == false)
            {
                (this.DataContext as ProfilePanelViewModel).EditingPhoto = newEditingPhoto;

                BitmapImage newPhoto = new BitmapImage(new Uri(newEditingPhoto, UriKind.RelativeOrAbsolute));
                int minLength = newPhoto.PixelWidth < newPhoto.PixelHeight ? newPhoto.PixelWidth : newPhoto.PixelHeight;
                // Integer division, so the result is rounded down. A 500x400 photo gives 400/168 =
                // 2, and any photo whose shorter side is under 336 px gives a maximum of 1, which
                // allows no zoom at all. The file size and dimension check has already passed when
                // this runs.
                this.slider.Maximum = minLength / ProfilePanel.CENTER_CIRCLE_DIAMETER;

                this.CurrentWorkingStatus = ProfileWorkingStatus.Editting;
            }
        }

        /// <summary>
        /// Description: judge the point is in the center circle
        /// </summary>
        /// <param name="point">the point position</param>
        /// <returns>the result of judging</returns>
        private bool IsInCenterCircle(Point point)
        {
            Boolean result = false;

            Point circleCenterPosition = new Point(CENTER_CIRCLE_RADIUS, CENTER_CIRCLE_RADIUS);

            // 7056 is 84 squared. The point counts as inside only when it lies strictly within the
            // radius, so a point exactly on the edge is not a hit.
            if (((point.X - circleCenterPosition.X) * (point.X - circleCenterPosition.X) + (point.Y - circleCenterPosition.Y) * (point.Y - circleCenterPosition.Y)) < 7056)
            {
                // XX^2+YY^2<R^2
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Description: judge the point is in the right bottom circle
        /// </summary>
        /// <param name="point">the point position</param>
        /// <returns>the result of judging</returns>
        private bool IsInRightBottomCircle(Point point)
        {
            Boolean result = false;

            Point circleCenterPosition = new Point(143.40594059405942, 143.40594059405942);

            // 676 is 26 squared, the radius of the 52 px badge circle. The centre is given in the
            // 168 px image's coordinates.
            if (((point.X - circleCenterPosition.X) * (point.X - circleCenterPosition.X) + (point.Y - circleCenterPosition.Y) * (point.Y - circleCenterPosition.Y)) < 676)
            {
                // XX^2+YY^2<R^2
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Description: get the user selected photo's complete file name
        /// </summary>
        /// <returns>the photo file name</returns>
        private string GetUserSelectedPhoto()
        {
            string result = string.Empty;

            // the common dialog of file select
            OpenFileDialog ofd = new OpenFileDialog();

            // configure the select file dialog's style, should use MSDN's normative
            ofd.Filter = "";
            ImageCodecInfo[] infos = ImageCodecInfo.GetImageEncoders();
            string split = string.Empty;
            foreach (ImageCodecInfo ImageCodecInfo in infos)
            {
                // Substring(8) assumes every encoder's CodecName has at least 8 characters before
                // the format name.
                string CodecName = ImageCodecInfo.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                ofd.Filter = string.Format("{0}{1}{2} ({3})|{3}", ofd.Filter, split, CodecName, ImageCodecInfo.FilenameExtension);
                split = "|";
            }

            ofd.Filter = string.Format("{0}{1}{2} ({3})|{3}", ofd.Filter, split, "All Files", "*.*");
            ofd.DefaultExt = ".png";

            // select a photo for directory selection when point is in the circle
            bool? userClickedOk = ofd.ShowDialog();
            if (userClickedOk == true)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(ofd.FileName);
                    // The size limit is checked before decoding, so files over 15,000,000 bytes
                    // are never loaded.
                    if (fileInfo.Length <= PHOTO_MAX_SIZE)
                    {
                        BitmapImage oriPicture = new BitmapImage(new Uri(ofd.FileName, UriKind.RelativeOrAbsolute));
                        // Both sides must be at least 240 px. A smaller image returns empty, and
                        // the caller then leaves the current photo unchanged.
                        if (oriPicture.PixelWidth < ORIGINAL_PICTURE_MIN_SIZE ||
                            oriPicture.PixelHeight < ORIGINAL_PICTURE_MIN_SIZE)
                        {
                            // below the min size, show information and will not change
                            result = string.Empty;
                            string messageInfo = this.FindResource("RPD_SETTING_PROFILE_PHOTO_FAIL_MIN_SIZE").ToString();
                            MessageBox.Show(messageInfo,
                                DRATAVIA_RPD_TITLE,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                        else
                        {
                            // open photo sucess
                            result = ofd.FileName;
                        }
                    }
                    else
                    {
                        // don't open big file
                        string messageInfo = String.Format("{0}{1}{2}{3}{4}",
                            ofd.FileName,
                            Environment.NewLine,
                            this.FindResource("RPD_SETTING_PROFILE_PHOTO_FAIL_OPEN").ToString(),
                            Environment.NewLine,
                            this.FindResource("RPD_SETTING_PROFILE_PHOTO_FAIL_OPEN_TOO_BIG").ToString());

                        MessageBox.Show(messageInfo,
                            DRATAVIA_RPD_TITLE,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        result = string.Empty;
                    }
                }
                catch (Exception)
                {
                    // Any failure to read or decode the file is reported, and the method returns
                    // empty.
                    result = string.Empty;
                    // can not open the photo file, show information
                    string messageInfo = String.Format("{0}{1}{2}{3}{4}",
                        ofd.FileName,
                        Environment.NewLine,
                        this.FindResource("RPD_SETTING_PROFILE_PHOTO_FAIL_OPEN").ToString(),
                        Environment.NewLine,
                        this.FindResource("RPD_SETTING_PROFILE_PHOTO_FAIL_OPEN_DETAIL").ToString());

                    MessageBox.Show(messageInfo,
                        DRATAVIA_RPD_TITLE,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }

            // The result is empty when the dialog is cancelled and on every rejection.
            return result;
        }

        /// <summary>
        /// Description: submit accepts the editing photo
        /// </summary>
        /// <param name="sender">the submit button</param>
        /// <param name="e">the event args of button</param>
        private void profileSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Fraction of the scaled image, from its left edge, where the 168-wide circle starts.
            // With ScaleX 2, tlt.X -50 and ActualWidth 300 this gives (84*1 + 50) / 600, about
            // 0.223. The scale is centred on (84,84), so the term 84*(ScaleX-1) moves the origin
            // back to the scaled image's left edge.
            double tlt_X = (ProfilePanel.CENTER_CIRCLE_RADIUS * (this.sfr.ScaleX - 1) - this.tlt.X) / (this.editingPhoto.ActualWidth * this.sfr.ScaleX);
            double tlt_Y = (ProfilePanel.CENTER_CIRCLE_RADIUS * (this.sfr.ScaleY - 1) - this.tlt.Y) / (this.editingPhoto.ActualHeight * this.sfr.ScaleY);
            // Width of the circle as a fraction of the scaled image width. With ActualWidth 300
            // and ScaleX 2 this gives 168/600 = 0.28. The view model gets both the offsets and
            // these lengths as fractions, not pixels.
            double hl = 168.0 / (this.editingPhoto.ActualWidth * this.sfr.ScaleX);
            double vl = 168.0 / (this.editingPhoto.ActualHeight * this.sfr.ScaleY);

            (this.DataContext as ProfilePanelViewModel).SaveUserHeadPhoto(tlt_X, tlt_Y, hl, vl);
            this.CurrentWorkingStatus = ProfileWorkingStatus.Normal;
        }

        /// <summary>
        /// Description: cancel the editing photo
        /// </summary>
        /// <param name="sender">the cancel button</param>
        /// <param name="e">the event args of button</param>
        private void profileCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CurrentWorkingStatus = ProfileWorkingStatus.Normal;
        }


        /// <summary>
        /// Description: clear he editing photo's zoom and translation status
        /// </summary>
        private void ClearEditingPhotoStatus()
        {
            this.tlt.X = 0;
            this.tlt.Y = 0;
            this.sfr.ScaleX = 1;
            this.sfr.ScaleY = 1;
            this.slider.Value = 1;
        }


        /// <summary>
        /// Description: when mouse left button down in editing photo
        /// </summary>
        /// <param name="sender">the editing photo</param>
        /// <param name="e">the event args of mouse</param>
        private void editingPhoto_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isMouseLeftButtonDown = true;

            this.previousMousePoint = e.GetPosition(this.editingPhoto);
        }


        /// <summary>
        /// Description: when mouse left button up in editing photo
        /// </summary>
        /// <param name="sender">the editing photo</param>
        /// <param name="e">the event args of mouse</param>
        private void editingPhoto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Description: when mouse leave editing photo
        /// </summary>
        /// <param name="sender">the editing photo</param>
        /// <param name="e">the event args of mouse</param>
        private void editingPhoto_MouseLeave(object sender, MouseEventArgs e)
        {
            this.isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Description: when mouse moved in editing photo
        /// </summary>
        /// <param name="sender">the editing photo</param>
        /// <param name="e">the event args of mouse</param>
        private void editingPhoto_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isMouseLeftButtonDown == true)
            {
                Point currentPoint = e.GetPosition(this.editingPhoto);

                TranslateTransform putedTransform = this.tlt;

                double pendingX = putedTransform.X + (currentPoint.X - this.previousMousePoint.X);
                double pendingY = putedTransform.Y + (currentPoint.Y - this.previousMousePoint.Y);

                double scaleX = this.sfr.ScaleX;
                double scaleY = this.sfr.ScaleY;

                // A move on this axis is dropped whole if it would put the left or the right edge
                // of the scaled image inside the circle. Nothing is clamped, so a fast drag can
                // stop short of the edge. The two axes are checked separately, so one can still
                // move while the other is blocked.
                if ((ProfilePanel.CENTER_CIRCLE_RADIUS * scaleX - pendingX) < ProfilePanel.CENTER_CIRCLE_RADIUS
                    || ((this.editingPhoto.ActualWidth - ProfilePanel.CENTER_CIRCLE_RADIUS) * scaleX + pendingX) < ProfilePanel.CENTER_CIRCLE_RADIUS)
                {
                    // do nothing
                }
                else
                {
                    putedTransform.X = pendingX;
                }

                if ((ProfilePanel.CENTER_CIRCLE_DIAMETER * scaleY / 2 - pendingY) < ProfilePanel.CENTER_CIRCLE_RADIUS
                    || ((this.editingPhoto.ActualHeight - ProfilePanel.CENTER_CIRCLE_RADIUS) * scaleY + pendingY) < ProfilePanel.CENTER_CIRCLE_RADIUS)
                {
                    // do nothing
                }
                else
                {
                    putedTransform.Y = pendingY;
                }

                // This is updated even when both axes were rejected, so the next delta starts from
                // the current pointer position and the image does not jump.
                this.previousMousePoint = currentPoint;
            }
        }

        /// <summary>
        /// Description: when the panel's status changed, the visible will be changed accordingly
        /// </summary>
        void WorkingStatusChanged()
        {
            if (this.currentWorkingStatus.Equals(ProfileWorkingStatus.Normal))
            {
                this.settingPictureGrid.Visibility = System.Windows.Visibility.Hidden;
                this.normalDisplayPictureGrid.Visibility = System.Windows.Visibility.Visible;
                // Going back to Normal resets pan and zoom. Setting the slider to 1 also raises
                // ValueChanged.
                ClearEditingPhotoStatus();
            }
            else if (this.currentWorkingStatus.Equals(ProfileWorkingStatus.Editting))
            {
                this.settingPictureGrid.Visibility = System.Windows.Visibility.Visible;
                this.normalDisplayPictureGrid.Visibility = System.Windows.Visibility.Hidden;
            }

            // broadcast the event
            if (this.WorkStatusChangedEvent != null)
            {
                this.WorkStatusChangedEvent(this, new WorkStatusChangedEventArgs(currentWorkingStatus));
            }
        }

        /// <summary>
        /// Description: when repeat button down
        /// </summary>
        /// <param name="sender">the down repeat button</param>
        /// <param name="e">the event args of mouse</param>
        private void lower_Click(object sender, RoutedEventArgs e)
        {
            this.slider.Value -= ZOOM_STEP;
        }

        /// <summary>
        /// Description: when repeat button up
        /// </summary>
        /// <param name="sender">the up repeat button</param>
        /// <param name="e">the event args of mouse</param>
        private void upper_Click(object sender, RoutedEventArgs e)
        {
            this.slider.Value += ZOOM_STEP;
        }

        /// <summary>
        /// Description: when value of slider changed
        /// </summary>
        /// <param name="sender">the slider</param>
        /// <param name="e">the event args of mouse</param>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Equal values also go this way, so setting the same scale only reapplies it and never
            // runs the edge correction in ZoomInImage.
            if (e.NewValue >= e.OldValue)
            {
                // new bigger, zoom out
                ZoomOutImage(e.NewValue);
            }
            else
            {
                // new smaller, zoom in
                ZoomInImage(e.NewValue);
            }
        }

        /// <summary>
        /// Description: zoom out editing image based on new scale value
        /// </summary>
        /// <param name="newScaleValue">the new scale value</param>
        private void ZoomOutImage(double newScaleValue)
        {
            // Scaling about (84,84), the centre of the circle, keeps the point under the circle's
            // centre fixed while the image grows.
            this.sfr.CenterX = ProfilePanel.CENTER_CIRCLE_RADIUS;
            this.sfr.CenterY = ProfilePanel.CENTER_CIRCLE_RADIUS;
            this.sfr.ScaleX = newScaleValue;
            this.sfr.ScaleY = newScaleValue;
        }

        /// <summary>
        /// Description: zoom in editing image based on new scale value
        /// </summary>
        /// <param name="newScaleValue">the new scale value</param>
        private void ZoomInImage(double newScaleValue)
        {
            // A scale of 1 or less is never applied when shrinking, so the image cannot get
            // smaller than its loaded size.
            if (newScaleValue <= 1)
            {
                //do nothing
            }
            else
            {
                double pendingX = tlt.X;
                double pendingY = tlt.Y;

                // The shrink is refused completely if the scaled image would no longer cover 168
                // px from its translated origin on either axis.
                if ((newScaleValue * this.editingPhoto.ActualWidth + this.tlt.X < ProfilePanel.CENTER_CIRCLE_DIAMETER)
                    || (newScaleValue * this.editingPhoto.ActualHeight + this.tlt.Y < ProfilePanel.CENTER_CIRCLE_DIAMETER))
                {
                    return;
                }

                // The left edge would enter the circle. The image is then pinned so its left edge
                // sits on the circle's left edge, unless the right edge would also be exposed.
                if (ProfilePanel.CENTER_CIRCLE_RADIUS * newScaleValue - pendingX < ProfilePanel.CENTER_CIRCLE_RADIUS)
                {
                    // This branch reads Width, not ActualWidth.
                    if (((this.editingPhoto.Width - ProfilePanel.CENTER_CIRCLE_RADIUS) * newScaleValue + pendingX)
                        < ProfilePanel.CENTER_CIRCLE_RADIUS)
                    {
                        // do nothing
                        return;
                    }
                    else
                    {
                        pendingX = ProfilePanel.CENTER_CIRCLE_RADIUS * (newScaleValue - 1);
                    }
                }
                else
                {
                    if (((this.editingPhoto.ActualWidth - ProfilePanel.CENTER_CIRCLE_RADIUS) * newScaleValue + pendingX)
                        < ProfilePanel.CENTER_CIRCLE_RADIUS)
                    {
                        // Only the right edge would be exposed, so X is shifted until the right
                        // edge meets the circle's right edge.
                        pendingX = -1 * ((this.editingPhoto.ActualWidth - ProfilePanel.CENTER_CIRCLE_RADIUS) * newScaleValue - ProfilePanel.CENTER_CIRCLE_RADIUS);
                    }
                    else
                    {
                        // do nothing
                    }
                }

                if (ProfilePanel.CENTER_CIRCLE_RADIUS * newScaleValue - pendingY < ProfilePanel.CENTER_CIRCLE_RADIUS)
                {
                    if (((this.editingPhoto.ActualHeight - ProfilePanel.CENTER_CIRCLE_RADIUS) * newScaleValue + pendingY)
                        < ProfilePanel.CENTER_CIRCLE_RADIUS)
                    {
                        // do nothing
                        return;
                    }
                    else
                    {
                        pendingY = ProfilePanel.CENTER_CIRCLE_RADIUS * (newScaleValue - 1);
                    }

                }
                else
                {
                    if (((this.editingPhoto.ActualHeight - ProfilePanel.CENTER_CIRCLE_RADIUS) * newScaleValue + pendingY)
                        < ProfilePanel.CENTER_CIRCLE_RADIUS)
                    {
                        pendingY = -1 * ((this.editingPhoto.ActualHeight - ProfilePanel.CENTER_CIRCLE_RADIUS) * newScaleValue - ProfilePanel.CENTER_CIRCLE_RADIUS);
                    }
                    else
                    {
                        // do nothing
                    }
                }

                // The scale and the translation are written together only after both axes pass. An
                // early return leaves both unchanged, and the slider keeps its new value.
                this.sfr.CenterX = ProfilePanel.CENTER_CIRCLE_RADIUS;
                this.sfr.CenterY = ProfilePanel.CENTER_CIRCLE_RADIUS;
                this.sfr.ScaleX = newScaleValue;
                this.sfr.ScaleY = newScaleValue;

                this.tlt.X = pendingX;
                this.tlt.Y = pendingY;
            }
        }
    }
}
