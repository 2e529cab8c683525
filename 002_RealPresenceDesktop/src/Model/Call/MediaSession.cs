/*
 * Keeps the media state for one call and forwards user actions to the media engine using the
 * call's terminal ID. That state is the list of video streams plus the mute, local-view,
 * content-sharing, FECC and audio-only flags. The constructor subscribes to six media event
 * dispatcher events, and Dispose removes the same six handlers, so each session must be disposed
 * to stop receiving notifications. A ringing or connected terminal status must reach
 * handleTerminalStatusChanged before MuteCall or SetLocalViewHide can succeed, because both need a
 * non-empty terminal ID. Dispatcher notifications update the stream list and flags, and the
 * changes are re-raised to subscribers as this class's own events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Collections.Concurrent;

using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.Call
{
    internal class MediaSession : IMediaSession, IDisposable
    {
        /// <summary>
        /// Through addStreamOrChangeResolution, each of remote_content, remote_people and pip_video
        /// appears at most once, because that path looks streams up by name.
        /// </summary>
        private ObservableCollection<VideoStream> _streams;
        private string _callId;
        /// <summary>
        /// Null until a TSRinging or TSConnected status arrives; while it is null or empty,
        /// MuteCall and SetLocalViewHide return false.
        /// </summary>
        private string _terminalID;
        private ContentStatus _contentStatus;

        private IMediaEngine _mediaEngine;
        private IMediaEventDispatcher _mediaEventDispatcher;

        #region IMediaSession

        #region PropertyChanged Event

        public event EventHandler SendContentChanged;
        public event EventHandler CallMuteStatusChanged;
        public event EventHandler LocalViewHideStatusStatusChanged;
        public event EventHandler AppContentFileChanged;
        public event EventHandler CommandStatusChanged;
        public event EventHandler AudioOnlyChanged;
        public event EventHandler<ContentChangedEventArgs> ContentCoverChanged;
        #endregion

        private bool _isMute = false;
        private bool _isLocalVIewHide = false;
        /// <summary>
        /// Starts true, so the first TSRinging, TSClosed or stopped-content notification turns it
        /// false and raises SendContentChanged.
        /// </summary>
        private bool _isSendingContent = true;
        private bool _feccFlag = false;
        private bool _audioOnlyFlag = false;

        public MediaSession(string callId, IMediaEventDispatcher mediaEventDispatcher, IMediaEngine mediaEngine)
        {
            _streams = new ObservableCollection<VideoStream>();
            _callId = callId;
            _mediaEngine = mediaEngine;

            _mediaEventDispatcher = mediaEventDispatcher;
            _mediaEventDispatcher.ResolutionChanged += OnResolutionChanged;
            _mediaEventDispatcher.ContentStatusChanged += OnContentStatusChanged;
            _mediaEventDispatcher.AppContentFileClosed += OnAppContentFileClosed;
            _mediaEventDispatcher.FeccFlagChanged += OnFeccFlagChanged;
            _mediaEventDispatcher.AudioOnlyChanged += OnAudioOnlyChanged;
            _mediaEventDispatcher.ContentCoverChanged += OnContentCoverChanged;
        }

        public bool FECCFlag
        {
            get { return _feccFlag; }
            // Stores the flag without raising any event; OnFeccFlagChanged raises
            // CommandStatusChanged afterwards instead.
            set
            {
                if (_feccFlag != value)
                {
                    _feccFlag = value;   
                }
            }
        }

        public bool AudioOnlyFlag
        {
            get { return _audioOnlyFlag; }
            // Raises AudioOnlyChanged with an empty EventArgs, and only when the value actually
            // changes.
            set
            {
                if (_audioOnlyFlag != value)
                {
                    _audioOnlyFlag = value;
                    if (AudioOnlyChanged != null)
                    {
                        AudioOnlyChanged.Invoke(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// CommandStatusChanged is raised with null event data on every notification, even when the
        /// flag did not change.
        /// </summary>
        private void OnFeccFlagChanged(object sender, FeccFlagChangedEventArgs arg)
        {
            FECCFlag = arg.FeccFlag;
            if (CommandStatusChanged != null)
                CommandStatusChanged(this, null);
        }

        /// <summary>
        /// Raises AudioOnlyChanged first, only if the value differs, and then CommandStatusChanged
        /// with null data on every notification.
        /// </summary>
        private void OnAudioOnlyChanged(object sender, AudioOnlyChangedEventArgs arg)
        {
            AudioOnlyFlag = arg.Flag;
            if (CommandStatusChanged != null)
                CommandStatusChanged(this, null);
        }

        public ObservableCollection<VideoStream> streams
        {
            get
            {
                return _streams;
            }
        }

        public bool IsMute
        {
            get
            {
                return _isMute;
            }

            // Unlike the other flag setters, this raises CallMuteStatusChanged with null data on
            // every assignment, even when the value is unchanged.
            set
            {
                _isMute = value;

                if (CallMuteStatusChanged != null)
                {
                    CallMuteStatusChanged(this, null);
                }
            }
        }

        public bool IsLocalViewHide
        {
            get
            {
                return _isLocalVIewHide;
            }

            set
            {
                if (_isLocalVIewHide != value)
                {
                    _isLocalVIewHide = value;

                    if (LocalViewHideStatusStatusChanged != null)
                    {
                        LocalViewHideStatusStatusChanged(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a terminal ID is known and the engine accepts the mute; on false,
        /// IsMute keeps its old value. The &amp;&amp; short-circuit means the engine is never
        /// called without a terminal ID.
        /// </summary>
        public bool MuteCall(bool mute)
        {
            if (!String.IsNullOrEmpty(_terminalID) && _mediaEngine.MuteCall(_terminalID, mute))
            {
                IsMute = mute;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The terminal ID is checked here but not passed to the engine, so the call is refused
        /// until the terminal is known.
        /// </summary>
        public bool SetLocalViewHide(bool LocalViewHide)
        {
            if (!String.IsNullOrEmpty(_terminalID) && _mediaEngine.SetLocalViewHide(LocalViewHide))
            {
                IsLocalViewHide = LocalViewHide;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Engine results are only logged and nothing is returned. IsSendingContent is not changed
        /// here; it follows the content status notifications handled in OnContentStatusChanged.
        /// </summary>
        public void SendContent(bool isSend, string monitorName,string windowIds)
        {
            LogManager.Debug("MediaSession - enter SendContent");
            if (isSend)    //send content
            {
                if (_mediaEngine.SendContent(_terminalID, false, monitorName, windowIds))
                {
                    LogManager.Debug(">>>>>>MediaSession - send content sucessfully");
                }
            }
            else if (_mediaEngine.StopContent(_terminalID))  //stop send content
            {
                LogManager.Debug(">>>>>>MediaSession - stop content successfully");
            }
            LogManager.Debug("MediaSession - exit SendContent");
        }

        public string TerminalID
        {
            get
            {
                return _terminalID;
            }

            set
            {
                if (_terminalID != value)
                {
                    _terminalID = value;
                }
            }
        }

        public bool IsSendingContent
        {
            get
            {
                return _isSendingContent;
            }

            // Raises SendContentChanged only when the value actually changes.
            set
            {
                LogManager.Debug(">>>>>>set isSendingContent");
                if (_isSendingContent != value)
                {
                    LogManager.Debug(">>>>>>before fire");
                    _isSendingContent = value;
                    if (SendContentChanged != null)
                    {
                        LogManager.Debug(">>>>>>fire SendContentChanged event");
                        SendContentChanged(this, new EventArgs());
                    }
                    LogManager.Debug(">>>>>>end fire");
                }
            }
        }

        public ContentStatus CurrentContentStatus
        { 
            get { return _contentStatus; }
            // Stores the status and raises CommandStatusChanged with null data on every
            // assignment, including when the status is the same.
            set 
            { 
                if(_contentStatus != value)
                    _contentStatus = value;
                if (CommandStatusChanged != null)
                    CommandStatusChanged(this, null);
            }
        }

        /// <summary>
        /// Creates a stream the first time a name is seen, with this call's ID and an empty display
        /// name; later calls with the same name only update its resolution. Example: REMOTEPEOPLE
        /// events of 1280x720 and then 640x360 leave one remote_people stream at 640x360.
        /// </summary>
        private void addStreamOrChangeResolution(string name, VideoType type, System.Drawing.Size resolution)
        {
            var stream = FindStreamWithName(name);

            if (stream == null)
            {
                stream = new VideoStream();

                stream.callID = _callId;
                stream.displayName = "";
                stream.name = name;
                stream.type = type;
                stream.Resolution = resolution;
                addStream(stream);
            }
            else
            {
                stream.Resolution = resolution;
            }
        }

        public void addStream(VideoStream stream)
        {
            // Skips a stream the collection already contains, so adding the same stream twice
            // leaves one entry.
            if (!_streams.Contains(stream))
            {
                _streams.Add(stream);
            }
        }
        public void removeStream(VideoStream stream)
        {
            _streams.Remove(stream);
        }

        /// <summary>
        /// Unlike MuteCall, this makes no terminal ID check; the current value, possibly null, goes
        /// straight to the engine.
        /// </summary>
        public void SendDTMF(DTMFKey key)
        {
            _mediaEngine.SendDTMF(_terminalID, key);
        }

        public void SendFECC(FECCKey key, FECCAction action)
        {
            _mediaEngine.SendFECC(_terminalID, key, action);
        }

        #endregion

        /// <summary>
        /// Statuses other than ringing, connected and closed are ignored. Closing clears the
        /// sending state and empties the stream list but leaves the terminal ID as it was.
        /// </summary>
        public void handleTerminalStatusChanged(TerminalStatusChangedReq req)
        {
            switch (req.terminalStatus)
            {
                case TerminalStatus.TSRinging:
                case TerminalStatus.TSConnected:

                    // Only TSRinging clears sending; TSConnected just takes the terminal ID.
                    if (req.terminalStatus != TerminalStatus.TSConnected)
                    {
                        IsSendingContent = false;
                    }

                    // TerminalInfo must be non-null for both the ringing and the connected status,
                    // since its terminalId is read unconditionally here.
                    _terminalID = req.TerminalInfo.terminalId;

                    break;

                case TerminalStatus.TSClosed:
                    IsSendingContent = false;
                    RemoveAllStreams();
                    break;
            }
        }
        public void OnResolutionChanged(object sender, ResolutionChangedEventArgs args)
        {
            // In a CG instance no streams are created or resized at all.
            if (ModuleContext.Instance.IsCGInstance)
            {
                LogManager.Debug("MediaSession:OnResolutionChanged - CGInstance, do not create stream");
                return;
            }
            // Each window ID maps to a fixed stream name and type; NONE_ID and any ID not listed
            // leave the streams untouched.
            switch (args.Resolution.windowId)
            {
                case WindowId.REMOTECONTENT_ID:
                    addStreamOrChangeResolution("remote_content", VideoType.content,
                        new System.Drawing.Size(args.Resolution.width, args.Resolution.height));
                    break;
                case WindowId.NONE_ID:
                    break;
                case WindowId.REMOTEPEOPLE_ID:
                    addStreamOrChangeResolution("remote_people", VideoType.people,
                        new System.Drawing.Size(args.Resolution.width, args.Resolution.height));
                    break;
                case WindowId.LOCALPEOPLE_ID:
                    addStreamOrChangeResolution("pip_video", VideoType.people,
                        new System.Drawing.Size(args.Resolution.width, args.Resolution.height));
                    break;
            }
        }

        public void OnAppContentFileClosed(object sender, EventArgs e)
        {
            if (AppContentFileChanged != null)
            {
                AppContentFileChanged(this, new EventArgs());
            }
        }

        public void OnContentCoverChanged(object sender, ContentChangedEventArgs args)
        {
            if (ContentCoverChanged != null)
            {
                ContentCoverChanged(this, args);
            }
        }

        public void OnContentStatusChanged(object sender, ContentStatusChangedEventArgs args)
        {
            // Skips a repeat of the current status when no reason is given, while a repeated
            // status with a non-empty reason is processed again. Example: with the current status
            // STOPPED, a STOPPED event with an empty reason returns here, but one with a reason
            // re-runs the removal and events below.
            if (CurrentContentStatus == args.ContentStatus.contentStatus &&
                String.IsNullOrEmpty(args.ContentStatus.reason))
                return;
 
            // Any status other than receiving drops the remote_content stream, and this happens
            // before subscribers hear about the new status.
            if (args.ContentStatus.contentStatus != ContentStatus.CONTENT_STATUS_RECEIVING)
            {
                RemoveContentStreams();
            }

            LogManager.Debug("OnContentStatusChanged: ContentStatus = {0}, IsSending = {1}", args.ContentStatus.contentStatus, IsSendingContent);
            
            CurrentContentStatus = args.ContentStatus.contentStatus;

            // Stopped, receiving and not-available all mean this side is not sending, and every
            // other status counts as sending. Example: RECEIVING sets IsSendingContent to false,
            // raising SendContentChanged only if it was true.
            if (args.ContentStatus.contentStatus == ContentStatus.CONTENT_STATUS_STOPPED ||
                args.ContentStatus.contentStatus == ContentStatus.CONTENT_STATUS_RECEIVING ||
                args.ContentStatus.contentStatus == ContentStatus.CONTENT_STATUS_NA) //stop content
            {
                if (IsSendingContent)
                    IsSendingContent = false;
            }
            else
                IsSendingContent = true;
            
        }

        private void RemoveAllStreams()
        {
            // Removes from the end one item at a time, so subscribers get a remove notification
            // for each stream rather than a single reset.
            while (_streams.Count > 0)
                _streams.RemoveAt(_streams.Count - 1);
        }

        private void RemoveContentStreams()
        {
            // Matches are collected first because removing from an ObservableCollection while
            // enumerating it throws an InvalidOperationException.
            var toremove = new List<VideoStream>();
            foreach(var s in _streams)
            {
                if (s.name.Equals("remote_content"))
                {
                    toremove.Add(s);
                }
            }

            foreach (var s in toremove)
                _streams.Remove(s);
        }
        /// <summary>
        /// Returns the first stream whose name matches exactly, or null when none does;
        /// addStreamOrChangeResolution relies on null to decide to create a stream.
        /// </summary>
        private VideoStream FindStreamWithName(string streamName)
        {
            foreach (var s in _streams)
            {
                if (s.name.Equals(streamName))
                {
                    return s;
                }
            }

            return null;
        }
        /// <summary>
        /// Builds a new array, so the result does not change when the collection later changes.
        /// </summary>
        private VideoStream[] FindStreamsWithType(VideoType videoType)
        {
            List<VideoStream> streams = new List<VideoStream>();

            foreach (var s in _streams)
            {
                if(s.type == videoType)
                {
                    streams.Add(s);
                }
            }

            return streams.ToArray();
        }

        /// <summary>
        /// Removes exactly the handlers added in the constructor; the stream list and flags are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            _mediaEventDispatcher.ResolutionChanged -= OnResolutionChanged;
            _mediaEventDispatcher.ContentStatusChanged -= OnContentStatusChanged;
            _mediaEventDispatcher.AppContentFileClosed -= OnAppContentFileClosed;
            _mediaEventDispatcher.FeccFlagChanged -= OnFeccFlagChanged;
            _mediaEventDispatcher.AudioOnlyChanged -= OnAudioOnlyChanged;
            _mediaEventDispatcher.ContentCoverChanged -= OnContentCoverChanged;
        }
    }
}
