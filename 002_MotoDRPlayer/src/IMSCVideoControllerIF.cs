/*
 * Callbacks from the video controller to its window; MainWindow implements them to refresh the
 * slider and time, show errors and name the main player.
 */
using System.Configuration.Assemblies;
using System.Windows ;

namespace Moto_DR_Player 
{
    public interface IMSCVideoControllerIF
    {
        void LoadVideoFinish();
        void UpdateSliderPos();
        void UpdateSliderPos(double second);
        void VideoError(string message);
        void SliderUserOp();
        MSCUWPMediaElement GetMainMedia();
        void VideoStopped();
    }
}
