/*
 * Maps fixed keys to the English texts the client shows, using one static dictionary built when
 * the class is first used. That dictionary is private and nothing here adds to it or changes it
 * after that, so every caller shares the same table read-only. GetString is the only way in:
 * callers pass a key and get either the table's text or, if the table lacks it, the key back.
 * Formatting is left to the caller, so a text with placeholders comes back raw, for example
 * "Dialing {0}..." rather than a finished sentence.
 */
using System.Collections.Generic;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// The client's text table: the English text of every key the code shows (messages, captions,
    /// tooltips, menu items, start-up stage names). Texts with {0}/{1} are used with string.Format
    /// by their callers. An unknown key gives the key itself, so a missing text is visible and
    /// never null.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, so a caller must match the casing
        /// exactly, as in "RPD_TOOLBAR_TITLE_HangUp". The initializer calls Add for each pair, so a
        /// duplicate key throws ArgumentException while the type is being initialised. The first
        /// GetString call then fails with TypeInitializationException, and so does every call after
        /// it. The group comments only arrange the entries for readers and have no effect on
        /// lookup. When a caller passes a text with {0} or {1} to string.Format, it must supply at
        /// least as many arguments as the highest index plus one, or Format throws FormatException.
        /// </summary>
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            // Start-up stages (StartupManager)
            { "RPD_STARTUP_LAUNCHRPD", "Launching RealPresence Desktop" },
            { "RPD_STARTUP_CHECKFOLDER", "Checking the user data folder" },
            { "RPD_STARTUP_PARALLELSP", "Starting services" },
            { "RPD_STARTUP_STARTUPP1", "Starting the engines" },
            { "RPD_STARTUP_STARTUPP2", "Loading user data" },
            { "RPD_STARTUP_PROBING", "Checking network ports" },
            { "RPD_STARTUP_LAUNCHLS", "Starting the log server" },
            { "RPD_STARTUP_LAUNCHSE", "Starting the service engine" },
            { "RPD_STARTUP_INITDBS", "Opening the database" },
            { "RPD_STARTUP_INITPFD", "Loading preferences" },
            { "RPD_STARTUP_VALIDUP", "Validating preferences" },
            { "RPD_STARTUP_INITIALIZEDPD", "Initializing provisioning data" },
            { "RPD_STARTUP_POSTSRPD", "Finishing start-up" },
            { "RPD_STARTUP_INITIALIZESC", "Initializing server connections" },
            { "RPD_STARTUP_LOGINCMAS", "Signing in to the provisioning server" },
            { "RPD_STARTUP_CONNECTINGCS", "Connecting to the call server" },
            { "RPD_STARTUP_STARTINGCR", "Starting the call history recorder" },
            { "RPD_STARTUP_CHECKINGLICENSE", "Checking the license" },
            { "RPD_STARTUP_INITAVO", "Initializing audio and video devices" },

            // System menu and tray menu
            { "RPD_MENU_IMPORT", "Import..." },
            { "RPD_MENU_EXPORT", "Export" },
            { "RPD_MENU_ABOUT", "About" },
            { "RPD_MENU_LOGCOLLECTOR", "Collect Logs" },
            { "RPD_MENU_CHECK_UPGRADE", "Check for Updates" },
            { "RPD_MENU_HELP", "Help" },
            { "RPD_MENU_EXIT", "Exit" },
            { "RPD_ABOUT_VERSION", "Version" },
            { "RPD_CONTEXTMENU_OPEN", "Open" },
            { "RPD_CONTEXTMENU_EXIT", "Exit" },

            // Error messages
            { "RPD_ERRMSG_40005", "The content sharing has ended." },
            { "RPD_ERRMSG_40007", "Error" },
            { "RPD_ERRMSG_40016", "No network connection is available. The application will close." },
            { "RPD_ERRMSG_40059", "Failed to join the meeting. The application will close." },

            // Calls
            { "RPD_DIALPAD_CALL", "Call" },
            { "RPD_DIALING_TO", "Dialing {0}..." },
            { "RPD_TOOLBAR_CONNECTING", "Connecting to" },
            { "RPD_TOOLBAR_INCOMINGCALL", "Incoming call from" },
            { "RPD_INCOMING_POPUPWIN_PROMPT", "Incoming call" },
            { "RPD_CONN_ANSWER", "Answer" },
            { "RPD_CONN_DECLINE", "Decline" },
            { "RPD_DISCONNECT_DURATION", "Call duration:" },
            { "RPD_BAD_SPEAKER_MSG", "The speaker may not work properly. Check the speaker or choose another one in the settings." },
            { "RPD_BAD_SPEAKER_HEADER", "Current speaker: " },
            { "RPD_ENABLE_SDP_MESSAGE", "Shortened SDP is enabled." },
            { "RPD_DISABLE_SDP_MESSAGE", "Shortened SDP is disabled." },
            { "RPD_ENABLE_MUSIC_MODE_MESSAGE", "Music mode is enabled." },
            { "RPD_DISABLE_MUSIC_MODE_MESSAGE", "Music mode is disabled." },

            // In-call toolbars
            { "RPD_TOOLBAR_STATISTICS", "Call Statistics" },
            { "RPD_TOOLBAR_ADJUSTVOLUME", "Adjust Volume" },
            { "RPD_TOOLBAR_MUTESYSTEMSPEAKER", "Speaker Muted" },
            { "RPD_TOOLBAR_TITLE_HangUp", "Hang Up" },
            { "RPD_TOOLBAR_AEC", "Echo Cancellation" },
            { "RPD_TOOLBAR_MENU", "Menu" },
            { "RPD_TOOLBAR_TITLE_DTMF", "Keypad" },
            { "RPD_TOOLBAR_TITLE_FECC", "Far-End Camera Control" },
            { "RPD_TOOLBAR_SHARECONTENT", "Share Content" },
            { "RPD_TOOLBAR_TITLE_SETTING", "Settings" },
            { "RPD_TOOLBAR_TITLE_MUSIC", "Music Mode" },
            { "RPD_TOOLBAR_TITLE_GroupChats", "Group Chats" },
            { "RPD_TOOLBAR_TITLE_Participants", "Participants" },
            { "RPD_TOOLBAR_CLOSEVIDEO", "Stop My Video" },
            { "RPD_TOOLBAR_OPENVIDEO", "Start My Video" },
            { "RPD_TOOLBAR_MUTEMIC", "Mute" },
            { "RPD_TOOLBAR_UNMUTEMIC", "Unmute" },
            { "RPD_TOOLBAR_HIDELOCALVIEW", "Hide Self View" },
            { "RPD_TOOLBAR_SHOWLOCALVIEW", "Show Self View" },
            { "RPD_TOOLBAR_MUTESPEAKER", "Mute Speaker" },
            { "RPD_TOOLBAR_UNMUTESPEAKER", "Unmute Speaker" },
            { "RPD_TOOLBAR_FULLSCREEN", "Full Screen" },
            { "RPD_TOOLBAR_EXITFULLSCREEN", "Exit Full Screen" },
            { "RPD_TOOLBAR_OPENWHITEBOARD", "Open Whiteboard" },
            { "RPD_TOOLBAR_CLOSEWHITEBOARD", "Close Whiteboard" },
            { "RPD_TOOLBAR_HIDECONFWINDOW", "Hide Conference Window" },
            { "RPD_TOOLBAR_RPWSCALL_PRESENTATION_RIGHT", "{0} has the presentation right." },
            { "RPD_STOPSHARING_BUTTON", "Stop Sharing" },
            { "RPD_SHOWCONTENTSHARINGMSG", "You are sharing content" },
            { "RPD_SHOWCONTENTSHARINGMSGBY", "You are sharing content as" },
            { "RPD_BLOCKCONTENTSHARINGMSG", "Content sharing is paused" },
            { "CONTENT_SHARING_REJECTED", "The far end rejected the content sharing." },
            { "CONTENT_SHARING_FAILED", "Content sharing failed." },

            // Web meetings
            { "RPD_RPWS_JOIN_MEETING", "Joining the meeting..." },
            { "RPD_RPWS_DROPPED_FROM_MEETING", "You were dropped from the meeting." },
            { "RPD_RPWS_ATTENDEE_WITH_SAME_ADDRESS_JOINED", "Another attendee with the same address joined the meeting." },
            { "RPD_RPWS_BUSY_SHARING_MSG", "You are sharing content. Stop sharing before joining the meeting." },

            // Connection status panel
            { "RPD_CONN_SERVICE", "Service" },
            { "RPD_CONN_CONNECTING", "Connecting..." },
            { "RPD_CONN_UNREGISTERED", "Unregistered" },
            { "RPD_CONN_DISABLED", "Disabled" },
            { "RPD_CONN_ACTIVE", "Active" },
            { "RPD_CONN_NETWORK", "Network" },
            { "RPD_CONN_MYNUMBER", "My Number" },
            { "RPD_CONN_NOVALIDNUMBER", "No valid number" },
            { "RPD_CONN_CMA", "Provisioning Server" },
            { "RPD_CONN_DISCONNECTED", "Disconnected" },
            { "RPD_CONN_H323", "H.323 Gatekeeper" },
            { "RPD_CONN_SIP", "SIP Server" },
            { "RPD_CONN_XMPP", "Presence Server" },

            // Contacts, directory, recents
            { "RPD_CONTACT_EDIT_PRE", "Edit" },
            { "RPD_CONTACT_ITEM_TOOLTIP", "Invite to chat" },
            { "RPD_CONTACT_DELETE", "Delete" },
            { "RPD_CONTACTDETAIL_CANCELBUTTONCONTENT", "Cancel" },
            { "RPD_CONTACTDETAIL_DELETECONTACTPROMPT", "Delete the contact \"{0}\"?" },
            { "RPD_CONTACTDETAIL_DELETEFREQUENTCONTACTPROMPT", "Remove \"{0}\" from the frequent contacts?" },
            { "RPD_ADDCONTACT_ADDCONTACTPROMPT", "\"{0}\" is already in your contacts. Add it anyway?" },
            { "RPD_EDITDEVICE_IPFORMATERROR", "The IP address format is not valid." },
            { "RPD_EDITDEVICE_IP0ERROR", "The IP address cannot start with 0." },
            { "RPD_EDITDEVICE_IP127ERROR", "The IP address cannot start with 127 (loopback)." },
            { "RPD_EDITDEVICE_IP223ERROR", "The first number of the IP address must not exceed 223." },
            { "RPD_EDITDEVICE_IP240ERROR", "The IP address is in a reserved range (240 and above)." },
            { "RPD_LDAP_SEARCHINGNORESULTPROMPTION", "No results found." },
            { "RPD_LDAP_TOGGLE_ALL", "All" },
            { "CANNOT_CONNECT_LDAP", "Cannot connect to the directory server." },
            { "RPD_RECENT_OUTGOINGCALL", "Outgoing Call" },
            { "RPD_RECENT_INCOMINGCALL", "Incoming Call" },
            { "RPD_RECENT_INCOMINGCALLMISSED", "Missed Call" },
            { "RPD_RECENT_CLEAR_CONFIRM_MSG", "Do you want to delete the whole call history?" },
            { "RPD_RECENT_CALL_FAILED", "The call could not be placed: the address is not valid." },

            // Chat and presence
            { "RPD_CHAT_TITLE", "Chat" },
            { "RPD_CHAT_INVITED_MESSAGE", "wants to add you as a contact." },
            { "RPD_CHAT_KICK_OFF_MESSAGE", "You have been signed out of chat because your account signed in from another location." },
            { "RPD_CHAT_KICK_OFF_TITLE", "Signed Out" },
            { "RPD_CHAT_STATUS_AVAILABLE", "Available" },
            { "RPD_CHAT_STATUS_AWAY", "Away" },
            { "RPD_CHAT_STATUS_BUSY", "Busy" },
            { "RPD_CHAT_STATUS_AVAILABLE_TOOLTIPS", "Available" },
            { "RPD_CHAT_STATUS_AWAY_TOOLTIPS", "Away" },
            { "RPD_CHAT_STATUS_BUSY_TOOLTIPS", "Busy" },
            { "RPD_CHAT_STATUS_OFFLINE_TOOLTIPS", "Offline" },
            { "RPD_CHAT_STATUS_UNKNOWN_TOOLTIPS", "Unknown" },

            // Calendar
            { "RPD_CALENDAR_CONFERENCE_IN_PROGRESS", "Conference in progress" },
            { "RPD_CALENDAR_NOMEETING", "No meetings scheduled." },
            { "RPD_CALENDAR_NORESPONSE", "The calendar server did not respond." },

            // Sign-in choice and scenario
            { "RPD_ENTRANCE_COMPANYMODE_DESC", "Sign in with your company account to use the services your company provides." },
            { "RPD_ENTRANCE_INDIVIDUALMODE_DESC", "Use the application on your own, without signing in to a server." },
            { "RPD_CLOUD_MODE_DESC", "Sign in with your cloud account." },
            { "RPD_SELECTSCENARIO_BTNCALL", "Call" },
            { "RPD_SELECTSCENARIO_BTNPAIR", "Pair" },
            { "SCENARIO_PREFERENCE", "Scenario Preference" },
            { "SCENARIO_PREFERENCE_MSGBOX_TITLE", "You chose \"{0}\"." },
            { "SCENARIO_PREFERENCE_MSGBOX_CONTENT", "Do you want to start with this choice next time?" },
            { "RPD_SIGNIN_FAILED", "Sign-in failed." },
            { "RPD_SIGNIN_EMPTY_SERVER", "Enter the server address." },
            { "RPD_SIGNIN_EMPTY_USERNAME", "Enter your user name." },
            { "RPD_SIGNIN_EMPTY_PASSWORD", "Enter your password." },

            // Settings
            { "RPD_SETTING_AUTOSELECT", "Auto Select" },
            { "RPD_SETTING_NO_AUDIO_DEVICE", "No audio device" },
            { "RPD_SETTING_ERROR_TITLE", "Settings Error" },
            { "RPD_SETTING_INPUTCHECK_REQUIRED_CMAFIELDS", "Enter the required provisioning server fields." },
            { "RPD_SETTING_INPUTCHECK_REQUIRED_GKFIELDS", "Enter the required H.323 gatekeeper fields." },
            { "RPD_SETTING_INPUTCHECK_REQUIRED_SIPFIELDS", "Enter the required SIP server fields." },
            { "RPD_SETTING_USE_PROV_QOS_WARN_HEADER", "Quality of Service" },
            { "RPD_SETTING_USE_PROV_QOS_WARN_MSG", "The provisioned QoS settings will be used. Continue?" },
            { "RPD_SETTING_HAB_INPUTPWD_MESSAGE3", "Enter the password to enable the test features." },
            { "RPD_SETTING_MUSIC_MODE_CALIBRATE_NOISE", "Calibrate Noise Floor" },
            { "RPD_SETTING_MUSIC_MODE_NEEDCALIBRATE", "The noise floor needs to be calibrated." },
            { "RPD_SETTING_MUSIC_MODE_CALIBRATING", "Calibrating the noise floor..." },
            { "RPD_SETTING_MUSIC_MODE_CALIBRATE_COMPLETE", "Noise floor calibration is complete." },
            { "RPD_SETTING_NAT_INVALID_UDP_PORT", "The UDP start port must be between {0} and {1}." },
            { "RPD_SETTING_NAT_INVALID_TCP_PORT", "The TCP start port must be between {0} and {1}." },
            { "RPD_SETTING_NAT_INVALID_WAN_ADDRESS", "The NAT public (WAN) address is not a valid IPv4 address." },

            // Export
            { "RPD_EXPORT_SUCCESS_MSG", "The following were exported:" },
            { "RPD_EXPORT_CALL_LOG", "Call history" },
            { "RPD_EXPORT_LOCAL_CONTACTS", "Local contacts" },
            { "RPD_EXPORT_CONFIGURATION", "Configuration" },
            { "RPD_IMPORT_SUCCESS_MSG", "The following were imported:" },
            { "RPD_IMPORT_FAILED_MSG", "The file cannot be imported. Choose a file made by Export." },

            // Licence
            { "RPD_LICENSE_ACTIVEERRORMSG", "Activation failed. Check the license number and activation key." },
            { "RPD_LICENSE_NOT_ACTIVATED", "The product is not activated." },
            { "RPD_LICENSE_NOT_USABLE", "The license cannot be used." },
            { "RPD_LICENSE_ACTIVATED", "The product is activated." },
            { "RPD_LICENSE_TRIAL_DAYS_LEFT", "Trial version: {0} days left." },
            { "RPD_LICENSE_IN_TRIAL", "Trial version." },

            // Software update
            { "RPD_UPDATE_NO_NEW_VERSION", "You have the latest version." },
            { "RPD_UPDATE_REQUIRED_MESSAGE", "Version {0} is required. The update starts now." },
            { "RPD_UPDATE_AVAILABLE_MESSAGE", "Version {0} is available. Do you want to update now?" },
            { "RPD_UPDATE_CONFIRM_TITLE", "Update Available" },
            { "RPD_UPDATE_CONFIRM_MSG", "Version {0} is available. Do you want to upgrade now?" },

            // Certificates
            { "RPD_CERTIFICATE_SERVER_CERT", "Server Certificate" },
            { "RPD_CERTIFICATE_SERVER_CERT_MSG", "The server's certificate could not be verified." },
            { "RPD_CERTIFICATE_CERT_TRUST_MSG", "Do you want to trust this certificate?" },
            { "RPD_CERTIFICATE_SUBJECT", "Subject: " },
            { "RPD_CERTIFICATE_ISSUER", "Issuer: " },
            { "RPD_CERTIFICATE_VERSION", "Version: " },
            { "RPD_CERTIFICATE_TIME", "Valid from {0} to {1}" },

            // Room pairing
            { "RPD_PPCIP_PANELTITLE", "Pair with a Room System" },
            { "RPD_PPCIP_ERROR_CONNECTION_FAILED", "Could not connect to the room system." },
            { "RPD_PPCIP_ERROR_INVALIDIPFORMAT", "The IP address format is not valid." },
            { "RPD_PPCIP_FAREND_BUSY", "The room system is busy." },
            { "RPD_PPCIP_INCORRECT_VERSION", "The room system's version is not supported." },
            { "RPD_PPCIP_INVALID_PASSWORD", "The password is not correct." },
            { "RPD_PPCIP_UNKNOWN", "An unknown error occurred." },
            { "RPD_SMARTPAIRING_PAIR", "Pair" },
            { "RPD_SMARTPAIRING_UNPAIR", "Unpair" },
            { "RPD_SMARTPAIRING_ROOMCONTROL", "Room Control" },
            { "RPD_SMARTPAIRING_ROOMCONTROL_DOESNOTSUPPORTOCULUS", "This room system does not support room control." },
            { "RPD_SMARTPAIRING_INCOMING_CALL", "Incoming call on the room system..." },
            { "RPD_SMARTPAIRING_OUTGOINGCALL_DISCONNECT", "The call has ended." },
            { "RPD_SMARTPAIRING_INCOMINGCALL_DISCONNECT", "The incoming call has ended." },
            { "RPD_SMARTING_CONNECTED", "Connected." },

            // Room pairing through the cloud service
            { "RPD_CCE_PANELTITLE", "Pairing" },
            { "RPD_CCE_CONFIRM_CAPTOIN", "Confirm" },
            { "RPD_CCE_RESTART_MESSAGE", "The application needs to restart. Click OK to restart it." },
            { "RPD_CCE_JOIN_CONFIRM_MESSAGE", "Another meeting is in progress. Do you want to leave it and join this meeting?" },
            { "RPD_CCE_DIALOUT_JOIN_CONFIRM_CAPTION", "Join Meeting" },
            { "RPD_CCE_DROP_DOWN_UNPAIR_CONFIRM_CAPTION", "Unpair" },
            { "RPD_CCE_DROP_DOWN_UNPAIR_CONFIRM_MESSAGE", "The connection to the room system was lost. Do you want to unpair?" },
            { "RPD_CCE_DROP_DOWN_DUPLICATE_USER_LOGIN_UNPAIR_CONFIRM_MESSAGE", "Your account signed in from another location. Do you want to unpair?" },
            { "RPD_CCE_MEETING_END_UNPAIR_CONFIRM_MESSAGE", "The meeting has ended. Do you want to unpair from the room system?" },
            { "RPD_CCE_PAIRED_TO_UNPAIR_INFO", "You are paired with a room system. Unpair?" },
            { "RPD_CCE_JOINED_TO_UNPAIR_INFO", "You are in the meeting \"{0}\". Unpairing will leave the meeting. Unpair?" },
            { "RPD_CCE_HANGUPTIPS", "Do you want to leave the meeting?" },
            { "RPD_CCE_HANGUP", "Hang Up" },
            { "RPD_CCE_TOOLBAR_VOLUME", "Volume" },
            { "RPD_CCE_TOOLBAR_SHARE_CONTENT", "Share Content" },
            { "RPD_CCE_TOOLBAR_DIALPAD", "Dial Pad" },
            { "RPD_CCE_TOOLBAR_START_RECORDING", "Start Recording" },
            { "RPD_CCE_TOOLBAR_STOP_RECORDING", "Stop Recording" },
            { "RPD_CCE_ERROR_PAIR_TIME_OUT", "Pairing timed out." },
            { "RPD_CCE_ERROR_PAIR_INVALID_ID", "The room ID is not valid." },
            { "RPD_CCE_ERROR_JOIN_FAILED", "Failed to join the meeting." },
            { "RPD_CCE_ERROR_JOIN_INVALID_ID", "The meeting ID is not valid." },
            { "RPD_CCE_ERROR_EP_DISCONNECT", "The room system is disconnected." },
            { "RPD_CCE_ERROR_SSO_AUTH", "Single sign-on authentication failed." },
        };

        /// <summary>
        /// Returns the table's text for a known key and otherwise echoes the key.
        /// GetString("RPD_MENU_EXIT") gives "Exit", and a key not in the table, such as
        /// "RPD_MENU_QUIT", gives "RPD_MENU_QUIT" back. A caller that formats the result, as in
        /// string.Format(GetString("RPD_DIALING_TO"), "1234"), gets "Dialing 1234...". An unknown
        /// key that has no braces passes through Format unchanged.
        /// </summary>
        public static string GetString(string key)
        {
            // Filled by TryGetValue; it is read only on the branch where the lookup succeeded.
            string value;
            // The null test comes first because Dictionary.TryGetValue throws
            // ArgumentNullException for a null key; the && short-circuits so the dictionary is
            // never asked about null.
            if (key != null && _strings.TryGetValue(key, out value))
            {
                // A matched key always yields a non-null text here, since every entry in the table
                // has a string literal as its value.
                return value;
            }
            // Reached for a null key or one missing from the table. A null key therefore returns
            // null, while any other missing key returns its own name.
            return key;
        }
    }
}
