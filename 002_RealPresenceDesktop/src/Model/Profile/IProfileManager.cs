/*
 * Manages the user's profile images and virtual business card: setting the card's text and switch,
 * cropping a head photo from a source image into a target path, and toggling the video-mute photo.
 */
namespace RealPresenceDesktop.Model.Profile
{
    public interface IProfileManager
    {
        void SetVirtualBusinessCard(string userName, string userTitle, string userLocation, bool isEnable);

        void CreateUserHeadPhoto(string srcPhothoPath, double xRatio, double yRatio, double widthRatio, double heightRatio, string targetPhotoPath);

        void SetVideoMutePhoto(bool isEnable);

        void SetVideoMutePhotoForStandAlone(bool isEnable);

        string CreateUserPhotoPath();

        string GetDefaultUserPhotoPath();
    }
}
