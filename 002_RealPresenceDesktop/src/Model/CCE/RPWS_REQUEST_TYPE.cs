namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// Requests sent to the page. RpwsUtils.GetRequestMethodFormat maps each to the script call
    /// that carries it.
    /// </summary>
    public enum RPWS_REQUEST_TYPE
    {
        //rpws domain
        RPWS_SET_LOG_LEVEL,
        RPWS_GET_VERSION,
        RPWS_SERVICE_LIST_REQUEST,
        RPWS_SERVICE_VERSION_REQUEST,
        RPWS_SELECT_VIEW,
        //auth domain
        RPWS_AUTH_LOGIN,
        //epctrl domain
        RPWS_EPCTRL_CONNECT_REQUEST,
        RPWS_EPCTRL_DISCONNECT_REQUEST,
        RPWS_EPCTRL_CLICK_TO_JOIN_REQUEST,
        RPWS_EPCTRL_SET_REQUEST,
        RPWS_EPCTRL_STATUS_REQUEST,
        RPWS_EPCTRL_COMMAND_REQUEST,
        RPWS_EPCTRL_WAKE_EP,
        //meetingCollab domain
        RPWS_MEETING_COLLAB_JOIN,
        RPWS_MEETING_COLLAB_START_RECORDING,
        RPWS_MEETING_COLLAB_STOP_RECORDING,
        RPWS_MEETING_COLLAB_DIAL_TO_EP_REQUEST,
        RPWS_MEETING_COLLAB_HANG_UP_EP_REQUEST,
        RPWS_MEETING_COLLAB_LEAVE,
        RPWS_MEETING_COLLAB_HANG_UP_ALL,
        //location domain
        RPWS_LOCATION_SET_MY_LOCATION,
        RPWS_LOCATION_FIND_DEVICES_BY_LOCATION,
        //main window of the web client
        RPWS_SET_VIEW,
        RPWS_GO,
    }
}
