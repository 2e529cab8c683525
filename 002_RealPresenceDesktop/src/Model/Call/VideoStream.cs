using System.Drawing;

namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// One video picture of a call ("remote_people", "remote_content" or "pip_video"); the media
    /// session updates Resolution as the engine reports new sizes.
    /// </summary>
    public class VideoStream
    {
        public string callID { get; set; }

        public string name { get; set; }

        public string displayName { get; set; }

        public VideoType type { get; set; }

        public Size Resolution { get; set; }
    }
}
