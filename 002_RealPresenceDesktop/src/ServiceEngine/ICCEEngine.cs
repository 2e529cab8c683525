/*
 * Controls a CCE session: pairing with a server and room, joining or leaving meetings, microphone
 * mute, recording, volume and hang-up. Each command returns an int, IsInP2PCall returns a bool,
 * and notifications arrive through NotificationReceived.
 */
using System;

namespace RealPresenceDesktop.ServiceEngine
{
    public interface ICCEEngine
    {
        int StartPair(string serverUrl, string userName, string password, string roomID);

        int CancelPairing();

        int Unpair();

        int JoinMeeting(string meetingID, string meetingPin, string dialString);

        int MuteMicphone(bool isMude);

        int DoRecording(bool isRecording);

        int SetVolume(int volumeValue);

        int HangUp();

        int Leave();

        int CancelJoining();

        bool IsInP2PCall();

        JOIN_TYPE CurrentJoinType { get; }

        event EventHandler<ServiceEngineNotificationEventArgs> NotificationReceived;
    }
}
