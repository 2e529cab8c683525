/*
 * Describes one piece of content to share. It pairs a window handle, kept as a string, with a
 * ContentType, and defaults to an empty handle and CONTENT_TYPE_APPLICATION.
 */
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.SmartPairing
{
    public class ContentItem
    {
        private string _contentHwnd = "";
        private ContentType _contentType = ContentType.CONTENT_TYPE_APPLICATION;

        public string ContentHwnd
        {
            get
            {
                return _contentHwnd;
            }

            set
            {
                if (_contentHwnd != value)
                {
                    _contentHwnd = value;
                }
            }
        }

        public ContentType ContentType
        {
            get
            {
                return _contentType;
            }

            set
            {
                if (_contentType != value)
                {
                    _contentType = value;
                }
            }
        }

        /// <summary>
        /// Restores the field-initializer defaults, so a cleared item matches a newly built one.
        /// </summary>
        public void Clear()
        {
            _contentHwnd = "";
            _contentType = ContentType.CONTENT_TYPE_APPLICATION;
        }
    }
}
