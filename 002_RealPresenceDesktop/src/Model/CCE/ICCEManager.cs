/*
 * Declares the CCE operations the views call: pairing with a room by its ID, joining the meeting
 * the paired room system takes part in, and controlling its microphone, recording, volume and
 * call. Results come back through the three events and the pair status properties.
 */
using System;

namespace RealPresenceDesktop.Model.CCE
{
    /// <summary>
    /// CCE pairing with a room system and control of the meeting it joins, for the views.
    /// </summary>
    public interface ICCEManager
    {
        /// <summary>
        /// Raised as the pairing state moves through CCE_PAIR_STATUS, from pairing to joined and
        /// back; CurrentPairStatus and LastPairStatus give the values.
        /// </summary>
        event EventHandler<CCEPairStatusChangedEventArgs> CCEPairStatusChanged;

        event EventHandler<CCEResponseReceivedEventArgs> CCEResponseReceived;

        event EventHandler<CCEMeetingPinCodeErrorEventArgs> CCEMeetingPinError;

        bool IsCCEEnable();

        bool IsIEVersionOK();

        int StartPair(string roomID);

        int CancelPairing();

        int Unpair();

        int JoinMeeting(string meetingID, string passCode, string dialString, string meetingName);

        int RetryJoinMeeting(string meetingPin);

        int MuteMicphone(bool isMute);

        int DoRecording(bool isRecording);

        int SetVolume(int volumeValue);

        int HangUp();

        int CancelJoining();

        CCE_CALL_TYPE GetCCECallType();

        void PrepareTrustedSite();

        IPairHistoryManager HistoryPairManager { get; }

        CCE_PAIR_STATUS CurrentPairStatus { get; }

        CCE_PAIR_STATUS LastPairStatus { get; }

        PairHistoryInfo LatestPairedInfo { get; }

        string CurrentMeetingNumber { get; }

        string CurrentMeetingName { get; set; }
    }
}
