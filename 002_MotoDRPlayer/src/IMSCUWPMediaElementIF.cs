
/*
 * Callbacks through which a listener learns that an MSCUWPMediaElement finished loading, paused,
 * stopped or started playing, or failed with a message.
 */
namespace Moto_DR_Player
{
    public interface IMSCUWPMediaElementIF {
        void MSCUWPMediaElement_LoadDone(MSCUWPMediaElement video);
        void MSCUWPMediaElement_Paused(MSCUWPMediaElement video);
        void MSCUWPMediaElement_Stopped(MSCUWPMediaElement video);
        void MSCUWPMediaElement_Play(MSCUWPMediaElement video);
        void MSCUWPMediaElement_Error(MSCUWPMediaElement video, string message);
    }
}
