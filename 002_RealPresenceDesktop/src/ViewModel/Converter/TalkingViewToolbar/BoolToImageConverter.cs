/*
 * Maps a bool plus a key string, passed as the ConverterParameter, to a pack URI for an icon under
 * the application's Resources/Icons folders. The key names both the control and its visual state:
 * most controls have a base key for the resting image plus keys ending in Hover and Press, and the
 * bool selects the toggled ("clicked" or "selected") artwork when true and the plain artwork when
 * false. Everything is a single lookup inside Convert with no shared state, and an unknown key
 * returns null rather than throwing.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RealPresenceDesktop.View;
using RealPresenceDesktop.Utilities;
using System.Globalization;

namespace RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar
{
    class BoolToImageConverter : IValueConverter
    {
        /// <summary>
        /// Each case only builds a string and loads nothing, so a wrong file path shows up only
        /// when the URI is resolved. Worked example: parameter "MicMuteHover" with true takes the
        /// first branch and returns the mic mute_clickedhover_70x60.png URI; with false it returns
        /// mic mute_hover_70x60.png.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LogManager.Debug("TalkingViewToolbar::Convert enter");
            // The cast unboxes directly, so a null value or any non-bool, such as an int, throws
            // before any key is examined.
            bool val = (bool)value;

            string res = null;

            // Using as instead of a cast means a non-string parameter becomes null, which the
            // switch sends to default, giving a null result instead of an exception.
            string imgType = parameter as string;
            // Logs the key and value on every call, so each re-evaluation of a binding adds one
            // line.
            LogManager.Debug("BoolToImageConverter::ImageType is {0}, value is {1}.", imgType, val);
            switch (imgType)
            {
                case "AESImage":
                    // The encryption indicator has one image per state and no hover or press keys:
                    // true gives the encrypted icon, false the unencrypted one.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/encrypted_61x35.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/unencrypted_61x35.png";
                    break;

                //video close image
                case "ShowVideo":
                    // Polarity here is the reverse of the mute keys below: for all three ShowVideo
                    // keys, true returns the plain close window 180x80 artwork and false the
                    // clicked artwork.
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/close window_180x80.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/close window_clicked_180x80.png";
                    break;
                case "ShowVideoHover":
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/close window_hover_180x80.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/close window_clickedhover_180x80.png";
                    break;
                case "ShowVideoPress":
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/close window_click_180x80.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/close window_clickedclick_180x80.png";
                    break;

                //mute mic button
                case "AppTopbarMicMute":
                    // For the top-bar mic mute trio, true returns the _clicked variants; for
                    // example AppTopbarMicMutePress with true gives mic_mute_clicked_click.png and
                    // with false mic_mute_click.png.
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute_clicked.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute.png";
                    break;
                case "AppTopbarMicMuteHover":
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute_clicked_hover.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute_hover.png";
                    break;
                case "AppTopbarMicMutePress":
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute_clicked_click.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute_click.png";
                    break;
                case "AppTopbarMicMuteDisabled":
                    // The disabled key ignores the bool and always returns the clicked image, so a
                    // disabled button looks the same whichever way the flag is set.
                    res = "pack://application:,,,/Resources/Icons/AppTopbar/mic_mute_clicked.png";
                    break;


                //video mute button
                case "AppTopbarVideoMute":
                    // Same three-key pattern as the mic mute group, but there is no disabled key
                    // for video, so a parameter such as AppTopbarVideoMuteDisabled falls through
                    // to default and returns null.
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/video_mute_clicked.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/video_mute.png";
                    break;
                case "AppTopbarVideoMuteHover":
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/video_mute_clicked_hover.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/video_mute_hover.png";
                    break;
                case "AppTopbarVideoMutePress":
                    res = val ? "pack://application:,,,/Resources/Icons/AppTopbar/video_mute_clicked_click.png" :
                                "pack://application:,,,/Resources/Icons/AppTopbar/video_mute_click.png";
                    break;

                //content button
                case "SendContent":
                    break;


                case "LocalViewHide":
                    // Self-view keys return the selfview_mute _clicked files when true, with
                    // _hover and _click suffixes added per state.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/selfview_mute_clicked.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/selfview_mute.png";
                    break;
                case "LocalViewHideHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/selfview_mute_clicked_hover.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/selfview_mute_hover.png";
                    break;
                case "LocalViewHidePress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/selfview_mute_clicked_click.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/selfview_mute_clicked.png";
                    break;
                case "VideoMute":
                    // Most in-call toolbar keys from here through FullScreenPress use 70x60 files
                    // whose names contain spaces, such as video mute_clicked_70x60.png; the spaces
                    // are part of the resource path and must match the packed file name exactly.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/video mute_clicked_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/video mute_70x60.png";
                    break;
                case "VideoMuteHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/video mute_clickedhover_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/video mute_hover_70x60.png";
                    break;
                case "VideoMutePress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/video mute_clickedclick_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/video mute_click_70x60.png";
                    break;
                case "MicMute":
                    // For the 70x60 keys, true adds clicked before the state, giving clickedhover
                    // and clickedclick for the Hover and Press keys, while false uses plain hover
                    // and click.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/mic mute_clicked_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/mic mute_70x60.png";
                    break;
                case "MicMuteHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/mic mute_clickedhover_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/mic mute_hover_70x60.png";
                    break;
                case "MicMutePress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/mic mute_clickedclick_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/mic mute_click_70x60.png";
                    break;
                case "SpeakerMute":
                    // Speaker keys map onto files named audio mute; for example SpeakerMutePress
                    // with false gives audio mute_click_70x60.png.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/audio mute_clicked_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/audio mute_70x60.png";
                    break;
                case "SpeakerMuteHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/audio mute_clickedhover_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/audio mute_hover_70x60.png";
                    break;
                case "SpeakerMutePress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/audio mute_clickedclick_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/audio mute_click_70x60.png";
                    break;
                case "DTMF":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/dtmf_clicked_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/dtmf_70x60.png";
                    break;
                case "DTMFHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/dtmf_clickedhover_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/dtmf_hover_70x60.png";
                    break;
                case "DTMFPress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/dtmf_clickedclick_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/dtmf_click_70x60.png";
                    break;
                case "FECC":
                    // FECC keys use an upper-case file prefix; FECCPress with true yields
                    // FECC_clickedclick_70x60.png.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/FECC_clicked_70x60.png" :
                                 "pack://application:,,,/Resources/Icons/TalkingToolbar/FECC_70x60.png";
                    break;
                case "FECCHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/FECC_clickedhover_70x60.png" :
                                 "pack://application:,,,/Resources/Icons/TalkingToolbar/FECC_hover_70x60.png";
                    break;
                case "FECCPress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/FECC_clickedclick_70x60.png" :
                                 "pack://application:,,,/Resources/Icons/TalkingToolbar/FECC_click_70x60.png";
                    break;
                case "Content":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/content_clicked_70x60.png" :
                                 "pack://application:,,,/Resources/Icons/TalkingToolbar/content_70x60.png";
                    break;
                case "ContentHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/content_clickedhover_70x60.png" :
                                 "pack://application:,,,/Resources/Icons/TalkingToolbar/content_hover_70x60.png";
                    break;
                case "ContentPress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/content_clickedclick_70x60.png" :
                                 "pack://application:,,,/Resources/Icons/TalkingToolbar/content_click_70x60.png";
                    break;
                case "SettingInCall":
                    // The settings keys use underscore-separated _clicked_hover and _clicked_click
                    // suffixes without a size, matching the top-bar style instead of the
                    // clickedhover style of the neighbouring toolbar keys.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/settings_in_call_clicked.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/settings_in_call.png";
                    break;
                case "SettingInCallHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/settings_in_call_clicked_hover.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/settings_in_call_hover.png";
                    break;
                case "SettingInCallPress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/settings_in_call_clicked_click.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/settings_in_call_click.png";
                    break;
                case "FullScreen":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/full screen_clicked_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/full screen_70x60.png";
                    break;
                case "FullScreenHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/full screen_clickedhover_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/full screen_hover_70x60.png";
                    break;
                case "FullScreenPress":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/full screen_clickedclick_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/full screen_click_70x60.png";
                    break;


                case "DialButton":
                    // Main-window tab keys use 51x32 images and have only base and Hover keys.
                    // When true, the Hover key returns the same selected image as the base key, so
                    // a selected tab keeps its look under the mouse and only unselected tabs show
                    // the hover artwork.
                    res = val ? "pack://application:,,,/Resources/Icons/dial_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/dial_normal_51x32.png";
                    break;
                case "DialButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/dial_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/dial_hover_51x32.png";
                    break;
                case "RecentButton":
                    res = val ? "pack://application:,,,/Resources/Icons/recent_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/recent_normal_51x32.png";
                    break;
                case "RecentButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/recent_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/recent_hover_51x32.png";
                    LogManager.Debug("BoolToImageConverter::Convert - RecentButton - {0}", val ? "Mute on Speaker" : "Mute off Speaker");
                    break;
                case "PPCIPButton":
                    // PPCIPButton and CCEButton below return identical tab_pairing URIs for every
                    // input, so both tabs render the same artwork.
                    res = val ? "pack://application:,,,/Resources/Icons/tab_pairing_selected.png" :
                                "pack://application:,,,/Resources/Icons/tab_pairing_normal.png";
                    break;
                case "PPCIPButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/tab_pairing_selected.png" :
                                "pack://application:,,,/Resources/Icons/tab_pairing_hover.png";
                    break;
                case "ContactButton":
                    res = val ? "pack://application:,,,/Resources/Icons/contacts_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/contacts_normal_51x32.png";
                    break;
                case "ContactButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/contacts_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/contacts_hover_51x32.png";
                    break;
                case "ChatButton":
                    res = val ? "pack://application:,,,/Resources/Icons/chat_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/chat_normal_51x32.png";
                    break;
                case "ChatButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/chat_selected_51x32.png" :
                                "pack://application:,,,/Resources/Icons/chat_hover_51x32.png";
                    break;
                case "TalkingChatButton":
                    // These in-call chat keys use the TalkingToolbar 70x60 chat files, separate
                    // from the ChatButton tab keys above, which use the 51x32 chat_selected files.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/chat_clicked_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/chat_70x60.png";
                    break;
                case "TalkingChatButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/chat_clickedhover_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/chat_hover_70x60.png";
                    break;
                case "TalkingChatbuttonPress":
                    // Keys are compared case-sensitively, so the parameter must spell this key
                    // with the lower-case b exactly as written here; "TalkingChatButtonPress"
                    // would fall to default and return null.
                    res = val ? "pack://application:,,,/Resources/Icons/TalkingToolbar/chat_clickedclick_70x60.png" :
                                "pack://application:,,,/Resources/Icons/TalkingToolbar/chat_click_70x60.png";
                    break;

                //for calendar
                case "CalendarButton":
                    // Calendar keys use tab_ files with no size suffix and follow the same rule as
                    // the other tabs: the selected image wins on hover when true.
                    res = val ? "pack://application:,,,/Resources/Icons/tab_calendar_selected.png" :
                                "pack://application:,,,/Resources/Icons/tab_calendar_normal.png";
                    break;
                case "CalendarButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/tab_calendar_selected.png" :
                                "pack://application:,,,/Resources/Icons/tab_calendar_hover.png";
                    break;
                case "CCEButton":
                    res = val ? "pack://application:,,,/Resources/Icons/tab_pairing_selected.png" :
                                "pack://application:,,,/Resources/Icons/tab_pairing_normal.png";
                    break;
                case "CCEButtonHover":
                    res = val ? "pack://application:,,,/Resources/Icons/tab_pairing_selected.png" :
                                "pack://application:,,,/Resources/Icons/tab_pairing_hover.png";
                    break;
                default:
                    // Unmatched keys, including null from a non-string parameter, leave res null.
                    break;
            }

            // Reached for every key, including unmatched ones, because each case ends in break
            // rather than return.
            LogManager.Debug("TalkingViewToolbar::Convert exit");
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, which limits this converter to one-way and one-time bindings.
            throw new NotImplementedException();
        }
    }
}
