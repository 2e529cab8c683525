namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// What a video stream carries: the participants' camera picture or shared content.
    /// </summary>
    public enum VideoType
    {
        people,
        content
    }
}
