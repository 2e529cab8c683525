/*
 * Lists the keys that name stored preferences, plus small enums for licence kinds, preset call
 * rates, send frame rates and sign-in modes. Only the first two preference keys carry explicit
 * numbers and the rest count upward from them, while the rate and frame enums use their own
 * figures as values.
 */
namespace RealPresenceDesktop.Model.Preference
{  

    /// <summary>
    /// Members after ENABLE_AUTO_CMA are numbered implicitly, so CMA_SERVER_ADDRESS is 2 and
    /// CMA_EMAIL is 3. Inserting, removing or moving a key renumbers every key below it, which
    /// matters wherever a key's number rather than its name is kept or compared.
    /// </summary>
    public enum PreferenceKey
    {
        /// <summary>
        /// These explicit values only fix the start of the numbering; without them the members
        /// would still be 0 and 1.
        /// </summary>
        ENABLE_CMA = 0,

        ENABLE_AUTO_CMA = 1,

        CMA_SERVER_ADDRESS,

        CMA_EMAIL,

        CMA_USER_NAME,

        CMA_PASSWORD,

        CMA_INTEGRATED_LOGIN,

        IS_SAVING_CMA_PASSWORD,

        CMA_SIGN_IN_MODE,

        RPCLOUD_CMA_USER_NAME,

        RPCLOUD_CMA_PASSWORD,

        IS_SAVING_RPCLOUD_CMA_PASSWORD,

        ENABLE_H323,

        GK_SERVER_REGISTRATION,

        GK_ADDRESS,

        H323_DISPLAYNAME,

        H323_ALIAS,

        H323_E164_NUMBER,

        H323_INBOUND_RATE,

        H323_OUTBOUND_RATE,

        H323_ENABLE_H460,

        ENABLE_SIP,

        SIP_SERVER_REGISTRATION,

        SIP_PROXY_SERVER,

        SIP_REGISTAR_SERVER,

        SIP_TRANSPORT,

        SIP_INBOUND_RATE,

        SIP_OUTBOUND_RATE,

        SIP_USERNAME,

        SIP_DOMAIN,

        SIP_AUTHORIZATION_NAME,

        SIP_PASSWORD,

        SIP_CLIENT_LISTENING_PORT,

        SIP_CLIENT_LISTENING_TLS_PORT,

        SIP_VERIFY_CERT,

        VIDEO_MUTE,

        VIDEO_INPUT,

        AUDIO_INPUT,

        AUDIO_OUTPUT,

        ALERT_AUDIO_OUTPUT,

        CALL_TCP_START_PORT,

        CALL_TCP_END_PORT,

        CALL_UDP_START_PORT,

        CALL_UDP_END_PORT, 

        USE_NAT_CONFIG,

        SUPPORT_SIMPLE_SDP,

        AUTO_DETECT_NAT_ADDRESS,

        NAT_WAN_ADDRESS,

        USE_FIXED_PORTS,

        DEFAULT_CALL_RATE,

        H264_HIGH_SUPPORT,

        VIDEO_RESOLUTION,

        NEVER_USE_QOS,

        QOS_SERVICE_TYPE,

        QOS_AUDIO,

        QOS_VIDEO,

        QOS_FECC,

        CALL_AES_ENCRYTPTION,

        CALL_STATS_INTERVAL,     

        ENABLE_PPCIP,

        ENABLE_PPCIP_AUTO_DETECT,

        CONTENT_IN_SECOND_MONITOR,

        ENABLE_HEADSET_ACOUSTIC_BUBBLE,

        ENABLE_KEYBOARD_NOISE_SUPPRESSION,

        LAST_USED_CALL_TYPE,

        DIALING_PREFERENCE,

        AUTO_START_PROGRAM,

        AUTO_CHECK_CALLTO_LINK,

        AUTO_CHECK_H323_LINK,

        AUTO_CHECK_SIP_LINK,

        APPTOOLBAR_TOGGLE_VIDEO,

        CLOUD_ACCOUNT_NAME,

        CLOUD_ACCOUNT_PASSWORD,

        AUTOANSWER,

        AUTO_ANSWER_AUDIO_MUTE,

        AUTO_ANSWER_VIDEO_MUTE,

        AUTO_VIDEO_MUTE_DIAL_IN,

        AUTO_AUDIO_MUTE_DIAL_IN,

        CMA_SOFTWARE_UPDATE_INTERVAL,

        ENABLE_CDR,

        CDR_SERVER,

        CDR_SERVER_ADDRESS,

        CDR_TRANSPORT,

        USE_ADLOGIN_CREDENTIALS,

        CDR_USER_NAME,

        CDR_PASSWORD,

        ENTRANCE_MODE,

        ENABLE_YOUAREMUTED,

        ENABLE_YOUAREMUTED_FACEDETECT,

        ENABLE_AUTO_FACE_BRIGHTEN,

        ENABLE_FACE_BRIGHTEN_DEMOMODE,

        ENABLE_NOISE_BLOCKER,

        ENABLE_VIRTUAL_BUSINESS_CARD,

        VIRTUAL_BUSINESS_CARD_NAME,

        VIRTUAL_BUSINESS_CARD_TITLE,

        VIRTUAL_BUSINESS_CARD_LOCATION,

        ENABLE_PROFILE_PHOTO,

        ENABLE_MUSIC_MODE,

        MUSIC_MODE_DISABLE_AEC,

        CALENDAR_ENABLE_CALENDAR,
        
        CALENDAR_EXCHANGE_SERVER,
        
        CALENDAR_ALERT_TONE,
        
        CALENDAR_DISPLAY_PRIVATE_MEETING,
        
        CALENDAR_MEETING_REMINDER_TIME,
        
        CALENDAR_CHECK_FOR_NEW_MESSAGE,

        CALENDAR_EMAIL_ADDRESS,

        CCE_ENABLE_CCE,

        CCE_EP_CONTROL_URL,

        CCE_BYOD_URL,

        CCE_END_POINT_ID,

        TEST_FEATURE_PASSWORD,

        EXIT_ON_CLICK,

        ENABLE_CLOSE_CAPTION,

        SCENARIO_SELECTION_SHOWED,

        SCENARIO_SELECTION_INDEX,

        ENABLE_SET_SAVE_PASSWORD,

        HTTP_TUNNEL_ENABLE,

        SIP_HTTP_TUNNEL_PROXY,

        SIP_HTTP_TUNNEL_PORT,

        MEDIA_HTTP_TUNNEL_PROXY,

        MEDIA_HTTP_TUNNEL_PORT,

        RPWS_API_LEVEL,

        /// <summary>
        /// ENABLE_VIDEO_FENCE is the last member, so keys appended after it leave every existing
        /// number unchanged.
        /// </summary>
        ENABLE_VIDEO_FENCE
    }

    /// <summary>
    /// KEY follows FILE implicitly and so is 1.
    /// </summary>
    public enum LicenceType
    {
        FILE = 0,
        KEY
    }

    /// <summary>
    /// Each value equals its rate, so (int)CALLRATE768 is 768 and AUDIOONLY is 64. No member is 0,
    /// so default(PreDefinedCallRate) matches no name, and casting an int such as 300 also yields
    /// an unnamed value.
    /// </summary>
    public enum PreDefinedCallRate
    {
        AUDIOONLY = 64,
        CALLRATE128 = 128,
        CALLRATE256 = 256,
        CALLRATE384 = 384,
        CALLRATE512 = 512,
        CALLRATE768 = 768,
        CALLRATE1024 = 1024,
        CALLRATE1472 = 1472,
        CALLRATE1920 = 1920
    }

    /// <summary>
    /// Values are the frame counts themselves, so (int)ThirtyFPS is 30; default(SendFPS) is 0,
    /// which no member names.
    /// </summary>
    public enum SendFPS
    {
        FifteenFPS = 15,
        ThirtyFPS = 30
    }

    /// <summary>
    /// RPCloud is implicitly 1, and Enterprise is the default value.
    /// </summary>
    public enum CMASignInMode
    {
        Enterprise = 0,
        RPCloud
    }
}
