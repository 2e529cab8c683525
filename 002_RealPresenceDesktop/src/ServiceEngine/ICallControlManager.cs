/*
 * Takes a config file path, initialises the H.323 and SIP stacks, signals config changes and
 * reports engine status.
 */
namespace RealPresenceDesktop.ServiceEngine
{
    interface ICallControlManager
    {
        void SetConfigFilePath(string path);

        void InitStack_H323();

        void InitStack_SIP();

        void ConfigChanged();

        ServiceEngineStatus EngineStatus { get; }
    }
}
