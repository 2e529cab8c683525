using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Profile
{
    /// <summary>
    /// The user's profile as the media processor shows it: the virtual business card laid over the
    /// local video, and the photo sent in place of the video while it is muted. Commands go to the
    /// media processor as "feature|action|arguments" text, like the other UI-to-MP commands.
    /// </summary>
    internal class ProfileManager : IProfileManager
    {
        private const string UserPhotoFolder = "UserPhoto";
        private const string UserPhotoFileName = "UserHeadPhoto.png";
        private const string DefaultPhotoFileName = "DefaultUserPhoto.png";

        private readonly IMediaEngine _mediaEngine;

        public ProfileManager(IMediaEngine mediaEngine)
        {
            _mediaEngine = mediaEngine;
        }

        /// <summary>
        /// The '|' separator is removed from the texts so it cannot split the command.
        /// </summary>
        public void SetVirtualBusinessCard(string userName, string userTitle, string userLocation, bool isEnable)
        {
            string cmd = string.Format("VirtualBusinessCard|SetBusinessCard|{0}|{1}|{2}|{3}",
                isEnable.ToString().ToLower(), Clean(userName), Clean(userTitle), Clean(userLocation));
            _mediaEngine.SendUI2MPReq(cmd);
        }

        /// <summary>
        /// Cuts the part of the source picture given as fractions of its width and height (for
        /// example 0.25, 0.25, 0.5, 0.5 is the middle quarter) and saves it as PNG to the target
        /// path. The source may be the target itself.
        /// </summary>
        public void CreateUserHeadPhoto(string srcPhothoPath, double xRatio, double yRatio, double widthRatio, double heightRatio, string targetPhotoPath)
        {
            try
            {
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                // Loaded completely now, so the file is not held open while it is overwritten.
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                source.UriSource = new Uri(Path.GetFullPath(srcPhothoPath), UriKind.Absolute);
                source.EndInit();

                int width = source.PixelWidth;
                int height = source.PixelHeight;
                int x = Clamp((int)Math.Round(xRatio * width), 0, width - 1);
                int y = Clamp((int)Math.Round(yRatio * height), 0, height - 1);
                int cropWidth = Clamp((int)Math.Round(widthRatio * width), 1, width - x);
                int cropHeight = Clamp((int)Math.Round(heightRatio * height), 1, height - y);

                CroppedBitmap cropped = new CroppedBitmap(source, new Int32Rect(x, y, cropWidth, cropHeight));

                string folder = Path.GetDirectoryName(Path.GetFullPath(targetPhotoPath));
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(cropped));
                using (FileStream stream = new FileStream(targetPhotoPath, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }
            }
            catch (Exception e)
            {
                LogManager.Error("ProfileManager::CreateUserHeadPhoto failed for {0}: {1}", srcPhothoPath, e.Message);
            }
        }

        /// <summary>
        /// Sends the user's own photo, or the default one when the user has none.
        /// </summary>
        public void SetVideoMutePhoto(bool isEnable)
        {
            string photo = CreateUserPhotoPath();
            if (!File.Exists(photo))
            {
                photo = GetDefaultUserPhotoPath();
            }
            SendVideoMutePhoto(isEnable, photo);
        }

        /// <summary>
        /// Without a signed-in user there is no own photo, so the default one is sent.
        /// </summary>
        public void SetVideoMutePhotoForStandAlone(bool isEnable)
        {
            SendVideoMutePhoto(isEnable, GetDefaultUserPhotoPath());
        }

        /// <summary>
        /// Where the user's head photo is kept, in the user's data folder; the folder is created
        /// when missing.
        /// </summary>
        public string CreateUserPhotoPath()
        {
            string userPath = ModuleContext.Instance.UserPath;
            if (string.IsNullOrEmpty(userPath))
            {
                userPath = Path.GetTempPath();
            }

            string folder = Path.Combine(userPath, UserPhotoFolder);
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception e)
            {
                LogManager.Error("ProfileManager::CreateUserPhotoPath cannot create {0}: {1}", folder, e.Message);
            }
            return Path.Combine(folder, UserPhotoFileName);
        }

        /// <summary>
        /// The default photo shipped in the program's Resources folder.
        /// </summary>
        public string GetDefaultUserPhotoPath()
        {
            string appFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            return Path.Combine(appFolder, "Resources", DefaultPhotoFileName);
        }

        private void SendVideoMutePhoto(bool isEnable, string photoPath)
        {
            string cmd = string.Format("VideoMutePhoto|SetVideoMutePhoto|{0}|{1}",
                isEnable.ToString().ToLower(), Clean(photoPath));
            _mediaEngine.SendUI2MPReq(cmd);
        }

        private static string Clean(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : text.Replace("|", " ");
        }

        private static int Clamp(int value, int min, int max)
        {
            if (max < min)
            {
                return min;
            }
            return value < min ? min : (value > max ? max : value);
        }
    }
}
