/*
 * Lists the kinds of media input and output sources, with AllIOSources standing for all three
 * kinds together.
 */
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.MediaControl
{
    public enum IOSourceType
    {
        VideoInputs = 0,
        AudioInputs = 1,
        AudioOutputs = 2,
        AllIOSources = 3
    }
}
