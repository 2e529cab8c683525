/*
 * Builds a notification tagged "StageUpdate" that reports one visibility change, of either the
 * content or the menu, as a value made of a category string and an isShow flag.
 */
using System;

namespace RealPresenceDesktop.Model.CCE.RpwsResponse.MeetingCollab
{
    public class StageUpdateNotification
    {
        private StageUpdateNotificationValue value_;
        public StageUpdateNotificationValue value { get { return value_; } set{ value_ = value;} }
        public string type = "StageUpdate";
        public StageUpdateNotification(Boolean? isShowContent, Boolean? isHideMenu)
        {
            // Content wins when both arguments are given, and isHideMenu is then ignored. If both
            // are null, value stays null. The menu flag is inverted, so isHideMenu true gives type
            // "menu" with isShow false.
            if (isShowContent != null)
                value = new StageUpdateNotificationValue(StageUpdateNotificationValue.TYPE_CONTENT, (bool)isShowContent);
            else if (isHideMenu != null)
                value = new StageUpdateNotificationValue(StageUpdateNotificationValue.TYPE_MENU, !((bool)isHideMenu));
        }
    }

    public class StageUpdateNotificationValue
    {
        public string type;
        public static string TYPE_CONTENT = "content";
        public static string TYPE_MENU = "menu";
        private bool isShow_;
        public bool isShow { get { return isShow_; } set{ isShow_ = value;} }
        public StageUpdateNotificationValue(string type, bool isShow)
        {
            this.type = type;
            this.isShow = isShow;
        }
    }
}
