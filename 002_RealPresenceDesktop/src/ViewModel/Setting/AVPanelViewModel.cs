/*
 * Keeps the audio/video settings panel's state: the lists of audio input and output devices, the
 * selected device on each side, the mute and echo-canceller flags, and several feature toggles.
 * Device arrays come from the retriever and are rebuilt into lists on every read. Selections are
 * loaded from and saved to preference items as serialized strings. Device-change, mute,
 * echo-canceller and music-mode events update the selection or flags in place. Choosing a
 * headset-named device on one side can pull the other side to a matching device; the _doAlign flag
 * stops that alignment from bouncing back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Telstar;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View;
using RealPresenceDesktop.XMLAPI;
using RealPresenceDesktop.XMLAPI.schema;
using Path = System.IO.Path;
using System.Management;
using System.IO;
using System.Windows.Input;

namespace RealPresenceDesktop.ViewModel.Setting
{
    /// <summary>
    /// Settings-panel view model: SaveAll writes the panel's values to preferences, CancelSetting
    /// reloads them, and most setters call NotifySettingChanged so the panel is marked as edited.
    /// </summary>
    public class AVPanelViewModel : SettingPanelBaseViewModel
    {
        /// <summary>
        /// Name fragments tested with string.Contains against device names, after Base64 decoding
        /// where callers decode. A name containing any of the five fragments below counts as a
        /// headset device for selection, alignment and music-mode filtering.
        /// </summary>
        public static string DRATAVIA_TELSTAR_DEVICE_NAME = "Dratavia VoxBox";
        public static string NORSAFEN_CALISTO_7200_NAME = "Norsafen Calisto 7200";
        public static string DRATAVIA_STUDIO_AUDIO_NAME = "Dratavia Studio Audio";
        /// <summary>
        /// A short fragment: any device whose name contains it anywhere counts as a headset device.
        /// </summary>
        public static string DRATAVIA_STUDIO_AUDIO_NAME_BLUETOOTH = "Studio";
        /// <summary>
        /// Also short, so it matches any name that contains these three letters.
        /// </summary>
        public static string PLT_BLUETOOTH = "PLT";
        public static string DRATAVIA_TELSTAR_BT_NAME = "Headset";

        /// <summary>
        /// Localized label. PreDealWithDeviceName replaces a name that begins with it with
        /// AUTO_IN_DB before serializing. The empty-list placeholders built as this label plus
        /// "--NULL" also begin with it.
        /// </summary>
        public static string AUTO_IN_UI = StringUtils.GetString("RPD_SETTING_AUTOSELECT");
        /// <summary>
        /// Value written for both id and name in place of the localized label, so the stored
        /// preference does not depend on the UI language.
        /// </summary>
        public static string AUTO_IN_DB = "AUTO";


        /// <summary>
        /// Preference source passed to the constructor; values and change-notifying items are
        /// fetched by PreferenceKey.
        /// </summary>
        private ISettingRetriever _preferenceManager;

        /// <summary>
        /// Taken from ModuleContext in the constructor. It supplies the raw device arrays, the
        /// initial mute state, and the source, mute and echo-canceller events.
        /// </summary>
        private IAvailableAvInputOutputRetriever avRetriever;

        /// <summary>
        /// Backing fields for the current selection. Writing them directly, as the quiet reload
        /// path does, skips the index update and NotifySettingChanged that the public setters
        /// perform.
        /// </summary>
        private AudioInputDevice _audioInput;
        private AudioOutputDevice _audioOutput;

        /// <summary>
        /// Copies of element 0 of the retriever's arrays, rebuilt by UpdateAvIODisplay. Each
        /// non-empty device list starts with one of them, so they must exist before
        /// AudioInputDevices or AudioOutputDevices is read.
        /// </summary>
        private AudioInputDevice _autoAudioInput;
        private AudioOutputDevice _autoAudioOutput;

        /// <summary>
        /// Filled in OnIOSourceChanged with the selection held before the display is rebuilt; in
        /// this class they are only logged.
        /// </summary>
        private AudioInputDevice _previousAudioInput;
        private AudioOutputDevice _previousAudioOutput;

        /// <summary>
        /// Positions in AudioInputDevices and AudioOutputDevices. During alignment each side reads
        /// the other side's index to find the device it should match.
        /// </summary>
        private int audioInputIndex;
        private int audioOutputIndex;

        /// <summary>
        /// Bound flags that are false while music mode is on.
        /// </summary>
        private bool _headsetAcousticBubbleValid;
        private bool _nosieBlockerValid;

        private bool bShowContentOtherScreen = false;

        private bool _audioInputMuted = false;
        private bool _audioOutputMuted = false;

        /// <summary>
        /// True whenever the last echo-canceller status was anything other than OK.
        /// </summary>
        private bool _aecBad = false;

        /// <summary>
        /// Parsed from the ENABLE_MUSIC_MODE preference. When true, SaveAll and CancelSetting leave
        /// the acoustic bubble and noise blocker preferences alone.
        /// </summary>
        private bool _isMusicMode = false;

        private bool _initialized = false;

        /// <summary>
        /// True while one side is being aligned to the other. It makes the select methods match by
        /// the other side's device name, and it stops the index setters from starting a second
        /// alignment.
        /// </summary>
        private bool _doAlign = false;

        private int curAudioInputDeviceIndex = -1;
        private int curAudioOutputDeviceIndex = -1;

        /// <summary>
        /// Backing field for EnableHeadsetAcousticBubble; SetForMusicModeEnable also writes it
        /// directly.
        /// </summary>
        private bool bEnableHeadsetAcousticBubble = false;

        private bool _enableYouAreMuted = false;

        private bool _enableYouAreMuted_FaceDetect = false;

        // 降噪功能
        private bool _enableNoiseBlocker = false;



        /// <summary>
        /// Subscribes to retriever and preference events, loads the selections and toggles, applies
        /// music mode, and then pushes the acoustic bubble and noise blocker state to their
        /// consumers.
        /// </summary>
        public AVPanelViewModel(ISettingRetriever val)
        {
            LogManager.Debug("AVPanelViewModel::start!");
            avRetriever = ModuleContext.Instance.AvailableAvInputOutputRetriever;
            // Removing before adding keeps this instance from being subscribed twice to the same
            // event. It does not remove handlers added by other instances, because a delegate
            // matches only the same target and method.
            avRetriever.AvailableIOSourceChanged -= OnIOSourceChanged;
            avRetriever.AvailableIOSourceChanged += OnIOSourceChanged;
            // Copies the retriever's current mute state; after this, OnAVMuteStatusChanged keeps
            // it current.
            AudioInputMuted = avRetriever.AudioInputMuted;
            AudioOutputMuted = avRetriever.AudioOutputMuted;
            
            avRetriever.AVMuteStatusChanged -= OnAVMuteStatusChanged;
            avRetriever.AVMuteStatusChanged += OnAVMuteStatusChanged;

            avRetriever.AVAecStatusChanged -= OnAVAecStatusChanged;
            avRetriever.AVAecStatusChanged += OnAVAecStatusChanged;

            _preferenceManager = val;

            // TryParse leaves _isMusicMode false when the value is missing or unparsable. The
            // Boolean.Parse call further down still throws on such a value.
            string isMusicModeStr = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_MUSIC_MODE);
            Boolean.TryParse(isMusicModeStr, out _isMusicMode);

            // Builds the auto entries before any device list is read and picks the initial
            // selections. With false, a selection restored from preferences goes through the quiet
            // path and does not mark the panel as edited.
            UpdateAvIODisplay(false);
            _initialized = true;

            string contentShareOnSecondMonitor = _preferenceManager.GetPreferenceValue(PreferenceKey.CONTENT_IN_SECOND_MONITOR);
            // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding white
            // space. Any other string throws FormatException, and null throws
            // ArgumentNullException.
            ShowContentOtherScreen = Boolean.Parse(contentShareOnSecondMonitor);

            // These assignments run through the public setters and so call NotifySettingChanged.
            // The bubble and noise blocker setters do this even when the value is unchanged.
            EnableHeadsetAcousticBubble = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_HEADSET_ACOUSTIC_BUBBLE));
            EnableYouAreMuted = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_YOUAREMUTED));
            EnableYouAreMuted_FaceDetect = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_YOUAREMUTED_FACEDETECT));
            EnableNoiseBlocker = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_NOISE_BLOCKER));

            // When the music-mode preference changes elsewhere, OnEnableMusicModeChanged
            // re-applies the mode and rebuilds the device display.
            PreferenceItem enableMusicModePreferenceItem = _preferenceManager.GetPreferenceItem(PreferenceKey.ENABLE_MUSIC_MODE);
            enableMusicModePreferenceItem.PreferenceItemChanged -= OnEnableMusicModeChanged;
            enableMusicModePreferenceItem.PreferenceItemChanged += OnEnableMusicModeChanged;
            // With isInit true, turning music mode off here re-reads the two toggles from
            // preferences but leaves the settings dirty flag as it is. Turning it on forces both
            // toggles' backing fields to false.
            SetForMusicModeEnable(Boolean.Parse(isMusicModeStr), true);

            // External changes to the stored audio input or output reload the selection quietly
            // through the PreferenceItemChanged handlers below.
            PreferenceItem audioInputPreferenceItem = _preferenceManager.GetPreferenceItem(PreferenceKey.AUDIO_INPUT);
            audioInputPreferenceItem.PreferenceItemChanged -= AudioInput_PreferenceItemChanged;
            audioInputPreferenceItem.PreferenceItemChanged += AudioInput_PreferenceItemChanged;
            PreferenceItem audioOutputPreferenceItem = _preferenceManager.GetPreferenceItem(PreferenceKey.AUDIO_OUTPUT);
            audioOutputPreferenceItem.PreferenceItemChanged -= AudioOutput_PreferenceItemChanged;
            audioOutputPreferenceItem.PreferenceItemChanged += AudioOutput_PreferenceItemChanged;

            // Applies the acoustic bubble and noise blocker values loaded above. Music mode may
            // have just forced both of them to false.
            CheckEnableIndicatorFiles();
        }

        /// <summary>
        /// Re-reads both stored selections. Passing false assigns the backing fields without
        /// marking the panel as edited.
        /// </summary>
        public void ReloadSettings( bool NotifySettingChanged = true )
        {
            LogManager.Debug("AVPanelViewModel::ReloadSettings start");

            // _initialized is cleared only for the length of the two reads.
            _initialized = false;
            getAudioInputFromDB( NotifySettingChanged );
            getAudioOutputFromDB( NotifySettingChanged );
            _initialized = true;
            
            LogManager.Debug("AVPanelViewModel::ReloadSettings end");
        }

        /// <summary>
        /// Serializes each selected device, writes it and the toggles through SaveChanges, and then
        /// applies the acoustic bubble and noise blocker values.
        /// </summary>
        public override void SaveAll()
        {
            // PreDealWithDeviceName returns null when nothing is selected, so null is what gets
            // written in that case.
            SaveChanges(PreferenceKey.AUDIO_INPUT, PreDealWithDeviceName(AudioInput));
            SaveChanges(PreferenceKey.AUDIO_OUTPUT, PreDealWithDeviceName(AudioOutput));
            SaveChanges(PreferenceKey.CONTENT_IN_SECOND_MONITOR, ShowContentOtherScreen.ToString());
            // In music mode the bubble and noise blocker fields are forced to false. Skipping them
            // here keeps the stored values, which SetForMusicModeEnable(false) reads back later.
            if (!_isMusicMode)
                SaveChanges(PreferenceKey.ENABLE_HEADSET_ACOUSTIC_BUBBLE, EnableHeadsetAcousticBubble.ToString());
            SaveChanges(PreferenceKey.ENABLE_YOUAREMUTED, EnableYouAreMuted.ToString());
            SaveChanges(PreferenceKey.ENABLE_YOUAREMUTED_FACEDETECT, EnableYouAreMuted_FaceDetect.ToString());
            if (!_isMusicMode)
                SaveChanges(PreferenceKey.ENABLE_NOISE_BLOCKER, EnableNoiseBlocker.ToString());
            CheckEnableIndicatorFiles();
        }

        /// <summary>
        /// Restores every panel value from stored preferences through the notifying paths.
        /// </summary>
        public override void CancelSetting()
        {
            getAudioInputFromDB();
            getAudioOutputFromDB();
            string enableContentInSecondMonitor = _preferenceManager.GetPreferenceValue(PreferenceKey.CONTENT_IN_SECOND_MONITOR);
            ShowContentOtherScreen = Boolean.Parse(enableContentInSecondMonitor);
            // In music mode the two toggles stay forced to false instead of showing their stored
            // values.
            if (!_isMusicMode)
            {
                EnableNoiseBlocker = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_NOISE_BLOCKER));
                EnableHeadsetAcousticBubble = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_HEADSET_ACOUSTIC_BUBBLE));
            }
            EnableYouAreMuted = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_YOUAREMUTED));
            EnableYouAreMuted_FaceDetect = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_YOUAREMUTED_FACEDETECT));
            LogManager.Debug("AVPanelViewModel::CancelSetting end");
        }

        /// <summary>
        /// Writes or removes the acoustic-bubble marker file and passes the noise blocker flag to
        /// MediaController.
        /// </summary>
        private void CheckEnableIndicatorFiles()
        {
            SetAcousticBubbleFileStatus(EnableHeadsetAcousticBubble);
            MediaController.Instance().EnableNoiseBlocker(EnableNoiseBlocker);
        }

        /// <summary>
        /// Keeps a marker file in the user's application-data folder: the file exists when
        /// AcousticStatus is true and is absent when it is false. Exceptions are logged and
        /// swallowed, so after a failure the file may not match AcousticStatus.
        /// </summary>
        private void SetAcousticBubbleFileStatus(bool AcousticStatus)
        {
            string appDataPath = SpecialFolderExtention.GetUserAppDataPath(Application.Current);
            string fileFullPath = Path.Combine(appDataPath, "enableHAB.dat");
            try
            {
                if (AcousticStatus)
                {
                    if (!File.Exists(fileFullPath))
                    {
                        // File.Create returns an open FileStream, and Close releases it at once.
                        // The file is left empty; only its presence carries meaning.
                        File.Create(fileFullPath).Close();
                        LogManager.Debug("In CheckEnableIndicatorFiles create file : " + fileFullPath);
                    }
                }
                else
                {
                    if (File.Exists(fileFullPath))
                    {
                        File.Delete(fileFullPath);
                        LogManager.Debug("In CheckEnableIndicatorFiles delete file : " + fileFullPath);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Debug("In CheckEnableIndicatorFiles catch exception. ex : " + e.Message); 
            }
        }

        /// <summary>
        /// Reloads the input selection quietly whenever the stored AUDIO_INPUT value changes.
        /// </summary>
        private void AudioInput_PreferenceItemChanged( object sender, PreferenceValueChangedEventArgs e )
        {
            LogManager.DebugMethodEnter();

            getAudioInputFromDB( false );

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Reloads the output selection quietly whenever the stored AUDIO_OUTPUT value changes.
        /// </summary>
        private void AudioOutput_PreferenceItemChanged( object sender, PreferenceValueChangedEventArgs e )
        {
            LogManager.DebugMethodEnter();

            getAudioOutputFromDB( false );

            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Replaces _audioInput with the entry in the current input list whose decoded name equals
        /// InputDevice's decoded name, and reports that entry's name to the HID handler. If no
        /// entry matches, _audioInput keeps its old value, but both property-changed events are
        /// still raised.
        /// </summary>
        private void SyncAudioInputWithInCall( AudioInputDevice InputDevice )
        {
            LogManager.DebugMethodEnter();

            string tmpStr = InputDevice.name;
            // Decoding both sides lets a Base64-encoded name match the same name in plain form.
            if (Util.IsBase64String(tmpStr))
            {
                tmpStr = Base64Encoder.Decode(tmpStr);
            }

            foreach ( AudioInputDevice inputDeviceItem in AudioInputDevices )
            {
                string inCallAudioDeviceName = inputDeviceItem.name;
                if (Util.IsBase64String(inCallAudioDeviceName))
                {
                    inCallAudioDeviceName = Base64Encoder.Decode(inCallAudioDeviceName);
                }

                if ( tmpStr.Equals( inCallAudioDeviceName ) )
                {
                    _audioInput = inputDeviceItem;
                    HIDHandler.GetInstance().setAudioInputID(_audioInput.name);
                    break;
                }
            }

            LogManager.Info("HID --- SyncAudioInputWithInCall");
            
            OnPropertyChanged("AudioInput");
            OnPropertyChanged("AudioInputIndex");

            LogManager.DebugMethodExit();
        }
        /// <summary>
        /// Works like SyncAudioInputWithInCall, but on the output list: it points _audioOutput at
        /// the list entry whose decoded name matches and reports that entry to the HID handler.
        /// </summary>
        private void SyncAudioOutputWithInCall(AudioOutputDevice OutputDevice)
        {
            LogManager.DebugMethodEnter();
            string tmpStr = OutputDevice.name;
            if (Util.IsBase64String(tmpStr)) tmpStr = Base64Encoder.Decode(tmpStr);
            foreach (AudioOutputDevice outputDeviceItem in AudioOutputDevices)
            {
                string inCallAudioDeviceName = outputDeviceItem.name;
                if (Util.IsBase64String(inCallAudioDeviceName)) inCallAudioDeviceName = Base64Encoder.Decode(inCallAudioDeviceName);
                if (tmpStr.Equals(inCallAudioDeviceName))
                {
                    _audioOutput = outputDeviceItem;
                    HIDHandler.GetInstance().setAudioOutputID(_audioOutput.name);
                    break;
                }
            }
            LogManager.Info("HID --- SyncAudioOutputWithInCall");
            OnPropertyChanged("AudioOutput");
            OnPropertyChanged("AudioOutputIndex");

            LogManager.DebugMethodExit();
        }

        

        /// <summary>
        /// Ignores video-input changes. For any audio change it records the current selection and
        /// rebuilds the device lists and selections on the UI thread.
        /// </summary>
        private void OnIOSourceChanged( object sender, AvailableIOSourceChangedEventArgs args )
        {
            LogManager.Debug("AVPanelViewModel::OnIOSourceChanged start");
            if ( args.SourceType != IOSourceType.VideoInputs )
            {
                // Raised on the start-up worker, maybe while this page is still being built on
                // the UI thread: the display is rebuilt there, once the page is whole.
                RunOnUIThread(() =>
                {
                    // Read before UpdateAvIODisplay replaces the selection, so these hold the
                    // devices chosen before the change.
                    _previousAudioInput = AudioInput;
                    _previousAudioOutput = AudioOutput;
                    LogManager.Debug("audiocheck: AVPanelViewModel::OnIOSourceChanged, _previousAudioInput: {0}", _previousAudioInput.name);
                    UpdateAvIODisplay();
                });
            }
            LogManager.Debug("AVPanelViewModel::OnIOSourceChanged end");
        }

        /// <summary>
        /// Any device value other than MUTE_DEV_AUDIO_IN is treated as the audio output.
        /// </summary>
        private void OnAVMuteStatusChanged( object sender, AVMuteStatusChangedEventArgs e )
        {
            LogManager.Debug("AVPanelViewModel::OnAVMuteStatusChanged start");
            if (e.Device == SystemMuteDevice.MUTE_DEV_AUDIO_IN)
            {
                AudioInputMuted = e.Muted;
                LogManager.Debug("AVPanelViewModel::OnAVMuteStatusChanged AudioInputMuted changed to : {0}" , e.Muted);
            }
            else
            {
                AudioOutputMuted = e.Muted;
                LogManager.Debug("AVPanelViewModel::OnAVMuteStatusChanged AudioOutputMuted changed to : {0}", e.Muted);
            }
            LogManager.Debug("AVPanelViewModel::OnAVMuteStatusChanged end");
        }

        /// <summary>
        /// Only AECStatus.OK clears AECBad; every other status sets it.
        /// </summary>
        private void OnAVAecStatusChanged( object sender, AVAecStatusChangedEventArgs e )
        {
            LogManager.Debug("AVPanelViewModel::OnAVAecStatusChanged start");
            if ( e.Status == AECStatus.OK )
            {
                AECBad = false;
                LogManager.Debug("AVPanelViewModel::OnAVAecStatusChanged, AECBad set to : {0}", AECBad);
            }
            else
            {
                AECBad = true;
                LogManager.Debug("AVPanelViewModel::OnAVAecStatusChanged, AECBad set to : {0}", AECBad);
            }
            LogManager.Debug("AVPanelViewModel::OnAVAecStatusChanged end");
        }

        /// <summary>
        /// Rebuilds the auto entries from element 0 of each retriever array. It then reads the
        /// HasNewAudioInput and HasNewAudioOutput codes from the AV manager to decide, for each
        /// side, whether to reload from preferences, adopt and save the manager's new device, fall
        /// back from it, or only refresh the bound index. Finally it tells the HID handler whether
        /// either side is a headset, and aligns the output when the input is one.
        /// </summary>
        private void UpdateAvIODisplay( bool NotifySettingChanged = true )
        {
            if ( ( null != avRetriever ) && ( null != avRetriever.AudioInputs ) && ( avRetriever.AudioInputs.Length > 0 ) )
            {
                // A new object on each call, so the lists built after this point no longer contain
                // the previous auto entry object.
                _autoAudioInput = new AudioInputDevice();
                _autoAudioInput.id = avRetriever.AudioInputs[0].id;
                _autoAudioInput.name = avRetriever.AudioInputs[0].name;
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, get audioinput[0] : {0}", _autoAudioInput.name);
            }

            if ((null != avRetriever ) && ( null != avRetriever.AudioOutputs ) && ( avRetriever.AudioOutputs.Length > 0 ) )
            {
                _autoAudioOutput = new AudioOutputDevice();
                _autoAudioOutput.id = avRetriever.AudioOutputs[0].id;
                _autoAudioOutput.name = avRetriever.AudioOutputs[0].name;
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, get AudioOutputs[0] : {0}", _autoAudioOutput.name);
            }

            // Code 2 skips this list refresh and every selection branch below, because none of
            // them tests for 2.
            if (ModuleContext.Instance.AVInputOutputManager.HasNewAudioInput != 2)
            {
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, HasNewAudioInput not 2");
                OnPropertyChanged("AudioInputDevices");
            }
            if (ModuleContext.Instance.AVInputOutputManager.HasNewAudioOutput != 2)
            {
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, HasNewAudioOutput not 2");
                OnPropertyChanged("AudioOutputDevices");
            }

            // Code -1: reload from the stored preference. NotifySettingChanged decides between the
            // marking setter and the quiet path.
            if ( ModuleContext.Instance.AVInputOutputManager.HasNewAudioInput == -1 )
            {
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, HasNewAudioInput -1");
                getAudioInputFromDB( NotifySettingChanged );
            }
            else if ( ModuleContext.Instance.AVInputOutputManager.HasNewAudioInput == 1 )
            {
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, HasNewAudioInput 1");
                // The setter changes the selection only if the list has an entry with the same
                // decoded name. The direct field write that follows makes sure the field holds the
                // manager's device either way, and SyncAudioInputWithInCall then swaps in the
                // list's own entry when one matches.
                AudioInput = ModuleContext.Instance.AVInputOutputManager.NewAudioInput;
                _audioInput = ModuleContext.Instance.AVInputOutputManager.NewAudioInput;
                SyncAudioInputWithInCall( _audioInput );
                // Code 1 also persists the adopted device immediately, without waiting for
                // SaveAll.
                SaveChanges( PreferenceKey.AUDIO_INPUT, PreDealWithDeviceName( AudioInput ) );
            }
            else if ( ModuleContext.Instance.AVInputOutputManager.HasNewAudioInput == 0 )
            {
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, HasNewAudioInput 0");
                // Code 0: if the current selection is the manager's NewAudioInput, move to a
                // headset input if the list has one, otherwise to the first entry. In any other
                // case only the index binding is refreshed.
                if ( ( ModuleContext.Instance.AVInputOutputManager.NewAudioInput != null ) && ( AudioInput == ModuleContext.Instance.AVInputOutputManager.NewAudioInput ) )
                {
                    if (isTelstarInAudioInputList()) { 
                        LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, isTelstarInAudioInputList:true");
                        selectAudioInputAsTelstar(true);
                    } else {
                        LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, isTelstarInAudioInputList:false");
                        // For a non-empty device array, element 0 is the _autoAudioInput object
                        // itself. With an empty array it is a freshly built "no audio device"
                        // placeholder.
                        AudioInput = AudioInputDevices[0];
                        _audioInput = AudioInputDevices[0];
                    }
                    
                    SyncAudioInputWithInCall(_audioInput); 
                    
                }
                else
                {
                    LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, AudioInputIndex");
                    OnPropertyChanged("AudioInputIndex");
                }
            }

            // Same branching for the output side, driven by HasNewAudioOutput and NewAudioOutput.
            if ( ModuleContext.Instance.AVInputOutputManager.HasNewAudioOutput == -1 )
            {
                getAudioOutputFromDB( NotifySettingChanged );
            }
            else if ( ModuleContext.Instance.AVInputOutputManager.HasNewAudioOutput == 1 )
            {
                AudioOutput = ModuleContext.Instance.AVInputOutputManager.NewAudioOutput;
                _audioOutput = ModuleContext.Instance.AVInputOutputManager.NewAudioOutput;
                SyncAudioOutputWithInCall(AudioOutput);
                SaveChanges(PreferenceKey.AUDIO_OUTPUT, PreDealWithDeviceName(AudioOutput));
            }
            else if ( ModuleContext.Instance.AVInputOutputManager.HasNewAudioOutput == 0 )
            {
                if ( ( ModuleContext.Instance.AVInputOutputManager.NewAudioOutput != null ) && ( AudioOutput == ModuleContext.Instance.AVInputOutputManager.NewAudioOutput ) )
                {
                    if (isTelstarInAudioOutputList()) {
                        selectAudioOutputAsTelstar(true);
                    } else {
                        AudioOutput = AudioOutputDevices[0];
                        _audioOutput = AudioOutputDevices[0];
                    }

                    SyncAudioOutputWithInCall(_audioOutput);
                }
                else
                {
                    OnPropertyChanged("AudioOutputIndex");
                }
            }

            // The HID handler gets true when either the selected input or the selected output has
            // a headset name.
            HIDHandler.GetInstance().preferenceAVchanged(isAudioOutputSelectAsTelstar() || isAudioInputSelectAsTelstar());

            // With _doAlign set, selectAudioOutputAsTelstar picks the first output whose decoded
            // name contains the name of the input-list entry at audioInputIndex, instead of the
            // first headset output.
            if (isAudioInputSelectAsTelstar()) {
                LogManager.Debug("audiocheck: AVPanelViewModel::UpdateAvIODisplay, isAudioInputSelectAsTelstar: true");
                _doAlign = true;
                notifyAudioOutputToAlign(true);
                _doAlign = false;
            }
        }

        /// <summary>
        /// Writes through the preference item so that the item's change notification goes out along
        /// with the new value.
        /// </summary>
        private void SaveChanges( PreferenceKey key, string value )
        {
            PreferenceItem item = _preferenceManager.GetPreferenceItem( key );
            item.ChangeValueAndNotify( value, null );
        }

        /// <summary>
        /// Picks the input selection from the stored AUDIO_INPUT string. An empty string or a
        /// failed deserialization gives list entry 0. A stored device is kept only if some list
        /// entry has both the same id and the same name; otherwise entry 0 is used. With
        /// NotifySettingChanged true the choice goes through the AudioInput setter, which updates
        /// the index and marks the panel edited; with false it is written to the field and synced
        /// quietly.
        /// </summary>
        private void getAudioInputFromDB( bool NotifySettingChanged = true )
        {
            LogManager.Debug("AVPanelViewModel---------::getAudioInputFromDB start" + AudioInput);
            string audioInputFromDBStr = _preferenceManager.GetPreferenceValue(PreferenceKey.AUDIO_INPUT);
            if (string.IsNullOrEmpty(audioInputFromDBStr))
            {
                if ( NotifySettingChanged )
                    AudioInput = AudioInputDevices[0];
                else
                {
                    _audioInput = AudioInputDevices[0];
                    SyncAudioInputWithInCall(_audioInput);
                }
            }
            else
            {
                object audioInputObjFromDB = null;
                AudioInputDevice audioInputFromDB = null;
                bool ret = Util.DeserializeStrToObj(audioInputFromDBStr, out audioInputObjFromDB);
                if (ret)
                {
                    audioInputFromDB = (AudioInputDevice)audioInputObjFromDB;
                    // Example: stored id "x1" and name "Mic", with an entry id "x1", name "Mic" in
                    // the list: inDevice is the stored object and the index is that entry's
                    // position. If the entry's id were "x2", inDevice would be entry 0 and the
                    // index 0.
                    AudioInputDevice inDevice = AudioInputDevices.Find(p => ((p.id == audioInputFromDB.id) && (p.name == audioInputFromDB.name)))!=null ? audioInputFromDB : AudioInputDevices[0];
                    // Matches by name only, and gives -1 if no entry has that name.
                    audioInputIndex = AudioInputDevices.FindIndex(p => (p.name == inDevice.name));

                    if ( NotifySettingChanged )
                        AudioInput = inDevice;
                    else
                    {
                        _audioInput = inDevice;
                        SyncAudioInputWithInCall(_audioInput);
                    }

                    // A second check, done by decoded name, in case the selection still names no
                    // listed device after the assignment above; in that case it falls back to
                    // entry 0.
                    if ( IsDeviceNotInSets( AudioInput, AudioInputDevices ) )
                    {
                        if (NotifySettingChanged)
                            AudioInput = AudioInputDevices[0];
                        else
                        {
                            _audioInput = AudioInputDevices[0];
                            SyncAudioInputWithInCall(_audioInput);
                        }
                    }
                }
                else
                {
                    if ( NotifySettingChanged )
                        AudioInput = AudioInputDevices[0];
                    else
                    {
                        _audioInput = AudioInputDevices[0];
                        SyncAudioInputWithInCall(_audioInput);
                    }
                    LogManager.Debug("AVPanelViewModel---------Deserialized audio input device failed. Using Auto selection");
                }

                LogManager.Debug("AVPanelViewModel---------::getAudioInputFromDB end" + AudioInput);
            }
        }

        /// <summary>
        /// Output counterpart of getAudioInputFromDB, with the same fallbacks to entry 0 and the
        /// same choice between the notifying setter and the quiet path.
        /// </summary>
        private void getAudioOutputFromDB( bool NotifySettingChanged = true )
        {
            LogManager.Debug("AVPanelViewModel---------::getAudioOutputFromDB srart" + AudioOutput);
            string audioOutputFromDBStr = _preferenceManager.GetPreferenceValue( PreferenceKey.AUDIO_OUTPUT );
            if ( string.IsNullOrEmpty( audioOutputFromDBStr ) )
            {
                if ( NotifySettingChanged )
                    AudioOutput = AudioOutputDevices[0];
                else
                {
                    _audioOutput = AudioOutputDevices[0];
                    SyncAudioOutputWithInCall(_audioOutput);
                }
            }
            else
            {
                object audioOutputObjFromDB = null;
                AudioOutputDevice audioOutputFromDB = null;

                bool ret = Util.DeserializeStrToObj(audioOutputFromDBStr, out audioOutputObjFromDB);
                if (ret)
                {
                    audioOutputFromDB = (AudioOutputDevice)audioOutputObjFromDB;
                    // Keeps the stored device only when an output entry has both the same id and
                    // the same name; otherwise entry 0 is used.
                    AudioOutputDevice outDevice = AudioOutputDevices.Find(p => ((p.id == audioOutputFromDB.id) && (p.name == audioOutputFromDB.name))) != null ? audioOutputFromDB : AudioOutputDevices[0];
                    audioOutputIndex = AudioOutputDevices.FindIndex(p => (p.name == outDevice.name));
                    if (NotifySettingChanged)
                        AudioOutput = outDevice;
                    else
                    {
                        _audioOutput = outDevice;
                        SyncAudioOutputWithInCall(_audioOutput);
                    }
                    if (IsDeviceNotInSets(AudioOutput, AudioOutputDevices))
                    {
                        if (NotifySettingChanged)
                            AudioOutput = AudioOutputDevices[0];
                        else
                        {
                            _audioOutput = AudioOutputDevices[0];
                            SyncAudioOutputWithInCall(_audioOutput);
                        }
                    }
                }
                else
                {
                    if ( NotifySettingChanged )
                        AudioOutput = AudioOutputDevices[0];
                    else
                    {
                        _audioOutput = AudioOutputDevices[0];
                        SyncAudioOutputWithInCall(_audioOutput);
                    }
                    LogManager.Debug("AVPanelViewModel---------Deserialized audio output device failed. Using Auto selection");
                }
                LogManager.Debug("AVPanelViewModel---------::getAudioOutputFromDB" + AudioOutput);
            }
        }

        /// <summary>
        /// Serializes a device for storage. A name that begins with AUTO_IN_UI is written as
        /// AUTO_IN_DB for both id and name. Example: a device named AUTO_IN_UI + "--NULL" is stored
        /// with id and name "AUTO". The device's fields are changed in place for the serialization
        /// and restored straight after it, so the caller's object keeps its original name and id.
        /// </summary>
        private string PreDealWithDeviceName( AudioInputDevice selectedDevice )
        {
            if ( null == selectedDevice )
                return null;

            string selectedName = selectedDevice.name;
            string selectedId = selectedDevice.id;

            if ( selectedDevice.name.StartsWith( AUTO_IN_UI ) )
            {
                selectedDevice.name = AUTO_IN_DB;
                selectedDevice.id = AUTO_IN_DB;
            }

            string selectedDevString = null;
            Util.SerializeObjToStr( selectedDevice, out selectedDevString );

            selectedDevice.name = selectedName;
            selectedDevice.id = selectedId;

            return selectedDevString;
        }

        /// <summary>
        /// Same conversion as the input overload, applied to an output device.
        /// </summary>
        private string PreDealWithDeviceName(AudioOutputDevice selectedDevice)
        {
            if (null == selectedDevice)
                return null;

            string selectedName = selectedDevice.name;
            string selectedId = selectedDevice.id;

            if ( selectedDevice.name.StartsWith( AUTO_IN_UI ) )
            {
                selectedDevice.name = AUTO_IN_DB;
                selectedDevice.id = AUTO_IN_DB;
            }

            string selectedDevString = null;
            Util.SerializeObjToStr(selectedDevice, out selectedDevString);

            selectedDevice.name = selectedName;
            selectedDevice.id = selectedId;

            return selectedDevString;
        }

        /// <summary>
        /// Returns true when device is null or when no entry in sets has the same decoded name. Ids
        /// are not compared.
        /// </summary>
        private bool IsDeviceNotInSets( AudioInputDevice device, List<AudioInputDevice> sets )
        {
            if ( null != device )
            {
                string tmpStr = device.name;
                if (Util.IsBase64String(tmpStr)) tmpStr = Base64Encoder.Decode(tmpStr);

                foreach ( AudioInputDevice audioItem in sets )
                {
                    string inCallAudioDeviceName = audioItem.name;
                    if (Util.IsBase64String(inCallAudioDeviceName)) inCallAudioDeviceName = Base64Encoder.Decode(inCallAudioDeviceName);
                    
                    if ( tmpStr.Equals(inCallAudioDeviceName))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Output overload of the same name-only membership test; null also gives true.
        /// </summary>
        private bool IsDeviceNotInSets(AudioOutputDevice device, List<AudioOutputDevice> sets)
        {
            if (null != device)
            {
                string tmpStr = device.name;
                if (Util.IsBase64String(tmpStr)) tmpStr = Base64Encoder.Decode(tmpStr);
                foreach (AudioOutputDevice audioItem in sets)
                {

                    string inCallAudioDeviceName = audioItem.name;
                    if (Util.IsBase64String(inCallAudioDeviceName)) inCallAudioDeviceName = Base64Encoder.Decode(inCallAudioDeviceName);

                    if (tmpStr.Equals(inCallAudioDeviceName))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a full output list: the auto entry followed by every device in order. Example:
        /// [A, B] gives [auto(copy of A), A, B]. A null or empty array gives two placeholders: an
        /// auto entry whose id and name are AUTO_IN_UI + "--NULL", and a "no audio device" entry
        /// with id "NULL".
        /// </summary>
        private List<AudioOutputDevice> addAutoItem( AudioOutputDevice[] arr )
        {
            if (null == arr || 0 == arr.Length)
            {
                return new List<AudioOutputDevice>()
                {
                    new AudioOutputDevice()
                    {
                        id = AUTO_IN_UI+"--NULL",
                        name = AUTO_IN_UI + "--NULL",
                    },
                    new AudioOutputDevice()
                    {
                        id = "NULL",
                        name = StringUtils.GetString("RPD_SETTING_NO_AUDIO_DEVICE")
                    }
                };
            }

            List<AudioOutputDevice> devs = new List<AudioOutputDevice>();
            devs.Add( _autoAudioOutput );
            for (int i = 1; i <= arr.Length; i++)
            {
                devs.Add(arr[i - 1]);
            }
            return devs;
        }

        /// <summary>
        /// Input version of addAutoItem, with the same shape and the same two placeholders for a
        /// null or empty array.
        /// </summary>
        private List<AudioInputDevice> addAutoItem( AudioInputDevice[] arr )
        {
            if (null == arr || 0 == arr.Length)
            {
                return new List<AudioInputDevice>()
                {
                    new AudioInputDevice()
                    {
                        id = AUTO_IN_UI + "--NULL",
                        name =  AUTO_IN_UI + "--NULL",
                    },
                     new AudioInputDevice()
                    {
                        id = "NULL",
                        name =  StringUtils.GetString("RPD_SETTING_NO_AUDIO_DEVICE") 
                    }
                };
            }

            List<AudioInputDevice> devs = new List<AudioInputDevice>();
            devs.Add( _autoAudioInput );
            for ( int i = 1; i <= arr.Length; i++ )
            {
                devs.Add( arr[i - 1] );
            }
            return devs;
        }

        /// <summary>
        /// Builds the output list that AudioOutputDevices returns. A null or empty array gives only
        /// the "no audio device" entry. Otherwise the auto entry comes first, and the other devices
        /// are filtered after it. It needs _autoAudioOutput to have been built by
        /// UpdateAvIODisplay.
        /// </summary>
        private List<AudioOutputDevice> addAutoItemInMusicMode( AudioOutputDevice[] arr )
        {
            LogManager.DebugMethodEnter();

            if ( null == arr || 0 == arr.Length )
            {
                return new List<AudioOutputDevice>()
                {
                    new AudioOutputDevice()
                    {
                        id = "NULL",
                        name =  StringUtils.GetString("RPD_SETTING_NO_AUDIO_DEVICE")
                    }
                };
            }

            string deviceName;
            List<AudioOutputDevice> devs = new List<AudioOutputDevice>();
            devs.Add( _autoAudioOutput );
            // With exactly one device, the list holds only the auto entry, which is a copy of that
            // device.
            if ( arr.Length > 1 )
            {
                for ( int i = 1; i <= arr.Length; i++ )
                {
                    // A device that shares either its id or its name with the auto entry is
                    // skipped. When the auto entry was built from this same array, that always
                    // drops element 0, which is present once already as the auto entry. Example:
                    // [A, B, C] gives [auto(A), B, C], before the name filter below is applied.
                    if ( ( arr[i - 1].id != _autoAudioOutput.id ) && ( arr[i - 1].name != _autoAudioOutput.name ) )
                    {
                        deviceName = arr[i - 1].name;
                        // && binds tighter than ||. A device is dropped only when its name
                        // contains "Stereo" and one of the listed names. Example: "Dratavia VoxBox
                        // Stereo" is dropped, "Dratavia VoxBox" is kept, and "Other Stereo" is
                        // kept.
                        if(!deviceName.Contains(DRATAVIA_TELSTAR_DEVICE_NAME) 
                            && !deviceName.Contains(NORSAFEN_CALISTO_7200_NAME)
                            && !deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME)
                            && !deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME_BLUETOOTH)
                            && !deviceName.Contains(PLT_BLUETOOTH)
                            || !deviceName.Contains("Stereo" ) )
                        {
                            devs.Add(arr[i - 1]);
                        }
                    }
                }
            }

            LogManager.DebugMethodExit();
            return devs;
        }

        /// <summary>
        /// Input counterpart of the music-mode list builder, with the same empty-array placeholder
        /// and the same skipping of devices that match the auto entry's id or name.
        /// </summary>
        private List<AudioInputDevice> addAutoItemInMusicMode( AudioInputDevice[] arr )
        {
            LogManager.DebugMethodEnter();

            if ( null == arr || 0 == arr.Length )
            {
                return new List<AudioInputDevice>()
                {
                     new AudioInputDevice()
                    {
                        id = "NULL",
                        name =  StringUtils.GetString("RPD_SETTING_NO_AUDIO_DEVICE") 
                    }
                };
            }

            string deviceName;
            List<AudioInputDevice> devs = new List<AudioInputDevice>();
            devs.Add( _autoAudioInput );
            if ( arr.Length > 1 )
            {
                for ( int i = 1; i <= arr.Length; i++ )
                {
                    if ( ( arr[i - 1].id != _autoAudioInput.id ) && ( arr[i - 1].name != _autoAudioInput.name ) )
                    {
                        deviceName = arr[i - 1].name;
                        // Keeps or drops each device by the same rule as the output list's filter.
                        if (!deviceName.Contains(DRATAVIA_TELSTAR_DEVICE_NAME)
                            && !deviceName.Contains(NORSAFEN_CALISTO_7200_NAME)
                            && !deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME)
                            && !deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME_BLUETOOTH)
                            && !deviceName.Contains(PLT_BLUETOOTH)
                            || !deviceName.Contains("Stereo"))
                        {
                            devs.Add(arr[i - 1]);
                        }
                    }
                }
            }

            LogManager.DebugMethodExit();
            return devs;
        }

        /// <summary>
        /// Rebuilt from the retriever on every read, so each read returns a new list. Indexes are
        /// meaningful only against the device array as it stands at that moment. The music-mode
        /// builder is used whether or not music mode is on.
        /// </summary>
        public List<AudioInputDevice> AudioInputDevices
        {
            get
            {
                return addAutoItemInMusicMode(avRetriever.AudioInputs);
            }
        }

        /// <summary>
        /// Rebuilt on every read, in the same way as AudioInputDevices.
        /// </summary>
        public List<AudioOutputDevice> AudioOutputDevices
        {
            get
            {
                return addAutoItemInMusicMode(avRetriever.AudioOutputs);
            }
        }

        /// <summary>
        /// True if any decoded entry name in the input list, the auto entry included, contains one
        /// of the headset name fragments.
        /// </summary>
        private bool isTelstarInAudioInputList()
        {
            foreach (AudioInputDevice inputDeviceItem in AudioInputDevices)
            {
                string deviceName = inputDeviceItem.name;
                if (Util.IsBase64String(deviceName))
                {
                    deviceName = Base64Encoder.Decode(deviceName);
                }

                if (deviceName.Contains(DRATAVIA_TELSTAR_DEVICE_NAME) || deviceName.Contains(NORSAFEN_CALISTO_7200_NAME) || deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME) || deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME_BLUETOOTH) || deviceName.Contains(PLT_BLUETOOTH))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Output-list version of the headset check.
        /// </summary>
        private bool isTelstarInAudioOutputList()
        {
            foreach (AudioOutputDevice inputDeviceItem in AudioOutputDevices)
            {
                string deviceName = inputDeviceItem.name;
                if (Util.IsBase64String(deviceName))
                {
                    deviceName = Base64Encoder.Decode(deviceName);
                }

                if (deviceName.Contains(DRATAVIA_TELSTAR_DEVICE_NAME) || deviceName.Contains(NORSAFEN_CALISTO_7200_NAME) || deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME) || deviceName.Contains(DRATAVIA_STUDIO_AUDIO_NAME_BLUETOOTH) || deviceName.Contains(PLT_BLUETOOTH))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests the given string as it is; callers that want Base64 names decoded must decode them
        /// first.
        /// </summary>
        private bool isAudioTelstar(string strDevName)
        {
            if (strDevName.Contains(DRATAVIA_TELSTAR_DEVICE_NAME) || strDevName.Contains(NORSAFEN_CALISTO_7200_NAME) || strDevName.Contains(DRATAVIA_STUDIO_AUDIO_NAME) || strDevName.Contains(DRATAVIA_STUDIO_AUDIO_NAME_BLUETOOTH) || strDevName.Contains(PLT_BLUETOOTH))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the stored name of _audioInput without Base64 decoding; a null selection gives
        /// false.
        /// </summary>
        private bool isAudioInputSelectAsTelstar()
        {
            if (null == _audioInput)
            {
                return false;
            }

            return isAudioTelstar(_audioInput.name);
        }

        /// <summary>
        /// Checks the stored name of _audioOutput without Base64 decoding; a null selection gives
        /// false.
        /// </summary>
        private bool isAudioOutputSelectAsTelstar()
        {
            if (null == _audioOutput)
            {
                return false;
            }

            return isAudioTelstar(_audioOutput.name);
        }

        /// <summary>
        /// Changes AudioInput in one of three ways. When selecting and _doAlign is set, it takes
        /// the first input whose decoded name contains the name of the output entry at
        /// audioOutputIndex. When selecting without _doAlign, it takes the first headset input.
        /// When not selecting, it takes the first non-headset input if the list has any headset
        /// device, and makes no change otherwise. Each way stops at the first match; if nothing
        /// matches, the selection stays as it is.
        /// </summary>
        private void selectAudioInputAsTelstar(bool isToSelect = false)
        {
            foreach (AudioInputDevice inputDeviceItem in AudioInputDevices)
            {
                string deviceName = inputDeviceItem.name;
                if (Util.IsBase64String(deviceName))
                {
                    deviceName = Base64Encoder.Decode(deviceName);
                }

                if (isToSelect)
                {
                    if (_doAlign)
                    {
                        // Reads the output list again here, so audioOutputIndex must be valid for
                        // that list.
                        var audioOut = AudioOutputDevices[audioOutputIndex];
                        if (deviceName.Contains(audioOut.name))
                        {
                            AudioInput = inputDeviceItem;
                            break;
                        }
                    }
                    else if (isAudioTelstar(deviceName))
                    {
                        AudioInput = inputDeviceItem;
                        break;
                    }
                }
                else
                {
                    // Example: in a list [auto(Mic), Headset], the auto entry is the first
                    // non-headset entry, so it becomes the selection.
                    if (isTelstarInAudioInputList())
                    {
                        if (!isAudioTelstar(deviceName))
                        {
                            AudioInput = inputDeviceItem;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }

                }

            }
        }

        /// <summary>
        /// Mirror of selectAudioInputAsTelstar for the output side. When aligning, it matches
        /// against the input-list entry at audioInputIndex.
        /// </summary>
        private void selectAudioOutputAsTelstar(bool isToSelect = false)
        {
            foreach (AudioOutputDevice outputDeviceItem in AudioOutputDevices)
            {
                string deviceName = outputDeviceItem.name;
                if (Util.IsBase64String(deviceName))
                {
                    deviceName = Base64Encoder.Decode(deviceName);
                }

                if (isToSelect)
                {
                    if (_doAlign)
                    {
                        var audioIn = AudioInputDevices[audioInputIndex];
                        if (deviceName.Contains(audioIn.name))
                        {
                            AudioOutput = outputDeviceItem;
                            break;
                        }
                    }
                    else if (isAudioTelstar(deviceName))
                    {
                        AudioOutput = outputDeviceItem;
                        break;
                    }
                }
                else
                {
                    if (isTelstarInAudioOutputList())
                    {
                        if (!isAudioTelstar(deviceName))
                        {
                            AudioOutput = outputDeviceItem;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }

                }

            }
        }

        /// <summary>
        /// Runs when a camera is chosen. True pulls both sides to headset devices; false may move
        /// the input off a headset. In either case the panel is marked edited. Because _doAlign is
        /// false on this path, each side picks the first headset device on its own list rather than
        /// matching the other side by name.
        /// </summary>
        public void selectUtopiaAVWhileSelectCamera(bool toSelectUtopiaCamera = true)
        {
            notifyAudioInputToAlign(toSelectUtopiaCamera);
            notifyAudioOutputToAlign(toSelectUtopiaCamera);
            NotifySettingChanged();
        }

        /// <summary>
        /// Acts only for true: it selects the output, tells the HID handler a headset is in use,
        /// and removes the acoustic-bubble marker file. The EnableHeadsetAcousticBubble property is
        /// not changed.
        /// </summary>
        private void notifyAudioOutputToAlign(bool toSelectVoxBox)
        {
            if (toSelectVoxBox)
            {
                selectAudioOutputAsTelstar(true);
                HIDHandler.GetInstance().preferenceAVchanged(true);
                SetAcousticBubbleFileStatus(false);
            }
        }

        /// <summary>
        /// For true it selects a headset input and removes the marker file. For false it acts only
        /// when the output list has a headset: it moves the input off a headset if one is selected,
        /// and then creates the marker file whatever EnableHeadsetAcousticBubble holds.
        /// </summary>
        private void notifyAudioInputToAlign(bool toSelectVoxBox)
        {
            if (toSelectVoxBox)
            {
                selectAudioInputAsTelstar(true);
                SetAcousticBubbleFileStatus(false);
            }
            else
            {
                if (isTelstarInAudioOutputList())
                {
                    if (isAudioInputSelectAsTelstar())
                    {
                        selectAudioInputAsTelstar(false);
                    }
                    SetAcousticBubbleFileStatus(true);
                }
            }
        }

        /// <summary>
        /// Selection by position, as used by the bound selector. Choosing a headset input also
        /// moves the output to the output whose name contains the input's name. Choosing a
        /// non-headset input leaves the output as it is, because notifyAudioOutputToAlign does
        /// nothing for false.
        /// </summary>
        public int AudioInputIndex
        {
            get
            {
                return audioInputIndex;
            }
            set
            {
                if ( value != audioInputIndex )
                {
                    // The field is assigned before AudioInput is set. When the AudioInput setter
                    // sets this index back to the same value, nothing happens, so the two setters
                    // do not loop.
                    audioInputIndex = value;
                    AudioInput = AudioInputDevices[audioInputIndex];
                    var toSelect = isAudioTelstar(AudioInput.name);
                    // Skipped while an alignment is already running, so that aligning the output
                    // does not come back and re-align the input.
                    if (!_doAlign)
                    {
                        _doAlign = true;
                        notifyAudioOutputToAlign(toSelect);
                        _doAlign = false;
                    }

                    OnPropertyChanged("AudioInputIndex");
                }
            }
        }

        /// <summary>
        /// Output selection by position. Unlike the input side, picking a non-headset output may
        /// also move the input off a headset, through notifyAudioInputToAlign(false).
        /// </summary>
        public int AudioOutputIndex
        {
            get
            {
                return audioOutputIndex;
            }
            set
            {
                if ( value != audioOutputIndex )
                {
                    audioOutputIndex = value;
                    AudioOutput = AudioOutputDevices[audioOutputIndex];
                    var toSelect = isAudioTelstar(AudioOutput.name);
                    if (!_doAlign)
                    {
                        _doAlign = true;
                        notifyAudioInputToAlign(toSelect);
                        _doAlign = false;
                    }

                    OnPropertyChanged("AudioOutputIndex");
                }
            }
        }

        /// <summary>
        /// Ignores null and the instance already selected. Otherwise it looks for the list entry
        /// with the same decoded name, sets the index, stores that entry and reports it to the HID
        /// handler. If no entry matches, the selection keeps its old value, but the
        /// property-changed event and NotifySettingChanged still fire.
        /// </summary>
        public AudioInputDevice AudioInput
        {
            get
            {
                return _audioInput;
            }
            set
            {
                LogManager.Debug("audiocheck: AudioInput start");
                if ( null != value && value != _audioInput )
                {
                    string tmpStr = value.name;
                    if (Util.IsBase64String(tmpStr)) tmpStr = Base64Encoder.Decode(tmpStr);
                    LogManager.Debug("audiocheck: AudioInput devicename: {0}", tmpStr);

                    foreach ( AudioInputDevice audioInput in AudioInputDevices )
                    {
                        string currDeviceName = audioInput.name;
                        if (Util.IsBase64String(currDeviceName)) currDeviceName = Base64Encoder.Decode(currDeviceName);

                        if ( tmpStr.Equals( currDeviceName ) )
                        {
                            LogManager.Debug("audiocheck: AudioInput currDeviceName is equal to devicename: {0}", currDeviceName);
                            // If the index changes, the index setter sets AudioInput again, which
                            // re-enters this setter, and may align the output, before _audioInput
                            // is assigned on the next line.
                            AudioInputIndex = AudioInputDevices.FindIndex(p => p.name == currDeviceName);
                            _audioInput = audioInput;
                            LogManager.Debug("audiocheck: AudioInput set _audioinput: {0}", _audioInput);
                            HIDHandler.GetInstance().setAudioInputID(_audioInput.name);
                            break;
                        }
                    }

                    LogManager.Info("HID --- set audioInput");
                    OnPropertyChanged("AudioInput");
                    NotifySettingChanged();
                }
                LogManager.Debug("audiocheck: AudioInput end");
            }
        }

        /// <summary>
        /// Output counterpart of the AudioInput setter: it matches by decoded name, updates the
        /// index (which may align the input), stores the list entry and reports it to the HID
        /// handler.
        /// </summary>
        public AudioOutputDevice AudioOutput
        {
            get
            {
                return _audioOutput;
            }
            set
            {
                if ( null != value && value != _audioOutput )
                {
                    string tmpStr = value.name;
                    if (Util.IsBase64String(tmpStr)) tmpStr = Base64Encoder.Decode(tmpStr);

                    foreach ( AudioOutputDevice audioOutput in AudioOutputDevices )
                    {
                        string currDeviceName = audioOutput.name;
                        if (Util.IsBase64String(currDeviceName)) currDeviceName = Base64Encoder.Decode(currDeviceName);

                        if (tmpStr.Equals(currDeviceName))
                        {
                            AudioOutputIndex = AudioOutputDevices.FindIndex(p => p.name == currDeviceName);
                            _audioOutput = audioOutput;
                            HIDHandler.GetInstance().setAudioOutputID(_audioOutput.name);
                            break;
                        }
                    }

                    LogManager.Info("HID --- set AudioOutput");
                    OnPropertyChanged("AudioOutput");
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors the system's microphone mute state. Changing it does not mark the panel as
        /// edited.
        /// </summary>
        public bool AudioInputMuted
        {
            get
            {
                return _audioInputMuted;
            }

            set
            {
                if ( value != _audioInputMuted )
                {
                    _audioInputMuted = value;
                    OnPropertyChanged( "AudioInputMuted" );
                }
            }
        }

        /// <summary>
        /// Set only from OnAVAecStatusChanged; it raises a property-changed event only when the
        /// value actually changes.
        /// </summary>
        public bool AECBad
        {
            get
            {
                return _aecBad;
            }

            set
            {
                if ( value != _aecBad )
                {
                    _aecBad = value;
                    OnPropertyChanged( "AECBad" );
                }
            }
        }

        /// <summary>
        /// Mirrors the system's output mute state, like AudioInputMuted.
        /// </summary>
        public bool AudioOutputMuted
        {
            get
            {
                return _audioOutputMuted;
            }

            set
            {
                if ( value != _audioOutputMuted )
                {
                    _audioOutputMuted = value;
                    OnPropertyChanged( "AudioOutputMuted" );
                }
            }
        }

        /// <summary>
        /// Stored in CONTENT_IN_SECOND_MONITOR by SaveAll. A real change marks the panel as edited.
        /// </summary>
        public bool ShowContentOtherScreen
        {
            get
            {
                return bShowContentOtherScreen;
            }
            set
            {
                if ( value != bShowContentOtherScreen )
                {
                    bShowContentOtherScreen = value;
                    OnPropertyChanged( "ShowContentOtherScreen" );
                    NotifySettingChanged();
                }
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment, including one with an unchanged value,
        /// raises property-changed and marks the panel as edited.
        /// </summary>
        public bool EnableHeadsetAcousticBubble
        {
            get
            {
                return bEnableHeadsetAcousticBubble;
            }
            set
            {
                bEnableHeadsetAcousticBubble = value;
                OnPropertyChanged("EnableHeadsetAcousticBubble");
                NotifySettingChanged();
            }
        }

        /// <summary>
        /// Marks the panel as edited only when the value actually changes.
        /// </summary>
        public bool EnableYouAreMuted
        {
            get
            {
                return _enableYouAreMuted;
            }
            set
            {
                if ( value != _enableYouAreMuted )
                {
                    _enableYouAreMuted = value;
                    OnPropertyChanged( "EnableYouAreMuted" );
                    NotifySettingChanged();
                }
            }
        }
        /// <summary>
        /// Same pattern as EnableYouAreMuted, stored under ENABLE_YOUAREMUTED_FACEDETECT.
        /// </summary>
        public bool EnableYouAreMuted_FaceDetect
        {
            get
            {
                return _enableYouAreMuted_FaceDetect;
            }
            set
            {
                if (value != _enableYouAreMuted_FaceDetect)
                {
                    _enableYouAreMuted_FaceDetect = value;
                    OnPropertyChanged("EnableYouAreMuted_FaceDetect");
                    NotifySettingChanged();
                }
            }
        }
        /// <summary>
        /// Like EnableHeadsetAcousticBubble, every assignment notifies and marks the panel as
        /// edited. The value reaches MediaController only through CheckEnableIndicatorFiles.
        /// </summary>
        public bool EnableNoiseBlocker
        {
            get
            {
                return _enableNoiseBlocker;
            }
            set
            {
                _enableNoiseBlocker = value;
                OnPropertyChanged("EnableNoiseBlocker");
                NotifySettingChanged();
                
            }
        }

        /// <summary>
        /// Disabled while the first call session is sending content. With no call sessions it is
        /// enabled.
        /// </summary>
        public bool EnableContentOtherScreenCheckbox
        {
            get
            {
                if ( ModuleContext.Instance.CallManager.callSessions.Count != 0 )
                {
                    return !( ModuleContext.Instance.CallManager.callSessions[0].mediaSession.IsSendingContent );
                }

                return true;
            }
        }

        /// <summary>
        /// Visible only with more than one screen. Hidden still keeps the element's layout space.
        /// </summary>
        public Visibility IsContentInOtherScreenVisible
        {
            get
            {
                System.Windows.Forms.Screen[] screens = DeviceUtils.GetScreens();
                if ( screens.Length > 1 )
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }

            // The assigned value is ignored; setting the property only raises property-changed, so
            // bound views read the getter again.
            set
            {
                OnPropertyChanged( "IsContentInOtherScreenVisible" );
            }
        }

        /// <summary>
        /// False while music mode is on; set only through SetForMusicModeEnable.
        /// </summary>
        public bool HeadsetAcousticBubbleValid
        {
            get
            {
                return _headsetAcousticBubbleValid;
            }

            set
            {
                if (_headsetAcousticBubbleValid == value)
                {
                    return;
                }

                _headsetAcousticBubbleValid = value;
                OnPropertyChanged("HeadsetAcousticBubbleValid");
            }
        }
        /// <summary>
        /// Companion flag for the noise blocker toggle, with the same rules as
        /// HeadsetAcousticBubbleValid.
        /// </summary>
        public bool NoiseBlockerValid
        {
            get
            {
                return _nosieBlockerValid;
            }

            set
            {
                if (_nosieBlockerValid == value)
                {
                    return;
                }

                _nosieBlockerValid = value;
                OnPropertyChanged("NoiseBlockerValid");
            }
        }

        

        /// <summary>
        /// Re-reads the music-mode preference, applies the mode, pushes the resulting bubble and
        /// noise blocker values, and then rebuilds the device lists and selections quietly.
        /// </summary>
        private void OnEnableMusicModeChanged(object sender, PreferenceValueChangedEventArgs args)
        {
            string isMusicModeStr = _preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_MUSIC_MODE);
            Boolean.TryParse(isMusicModeStr, out _isMusicMode);
            if (_isMusicMode)
            {
                SetForMusicModeEnable(true);
                CheckEnableIndicatorFiles();
            }
            else
            {
                SetForMusicModeEnable(false);
                CheckEnableIndicatorFiles();

            }
            UpdateAvIODisplay(false);
           
        }

        /// <summary>
        /// Force Apply Music Mode
        /// </summary>
        private void SetForMusicModeEnable( bool isEnabled, bool isInit = false )
        {
            // Both toggles become unavailable while music mode is on, and available again when it
            // is off.
            HeadsetAcousticBubbleValid = !isEnabled;
            NoiseBlockerValid = !isEnabled;

            if (isEnabled)
            {
                // Writing the backing fields directly forces both features off without raising
                // property-changed or NotifySettingChanged. The stored preferences are left
                // untouched, so they can be restored later.
                bEnableHeadsetAcousticBubble = !isEnabled;
                _enableNoiseBlocker = !isEnabled;
            }
            else
            {
                // Brings back the stored values through the setters, which mark the panel as
                // edited. Outside initialization the dirty flag is cleared afterwards, because
                // restoring stored values is not a user edit.
                bool cacheAcousticEnabled = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_HEADSET_ACOUSTIC_BUBBLE));
                bool cacheNoiseBlockerEnabled = Boolean.Parse(_preferenceManager.GetPreferenceValue(PreferenceKey.ENABLE_NOISE_BLOCKER));
                EnableNoiseBlocker = cacheNoiseBlockerEnabled;
                EnableHeadsetAcousticBubble = cacheAcousticEnabled;

                if (!isInit)
                {
                    SettingsViewModel.getInstance().IsSettingsDirty = false;
                }
            }
        }
    }
}
