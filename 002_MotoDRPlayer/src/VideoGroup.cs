/*
 * Loads a front and a rear VideoData one after the other and reports once both are built.
 * MergeVideo resets the counter and starts the front build. The front's LoadDone starts the rear
 * build, and the rear's LoadDone, the second call, settles frame sizes and notifies the
 * IVideoGroupIF listener.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using static Moto_DR_Player.ListData;

namespace Moto_DR_Player
{
    public class VideoGroup : VideoData.IVideoDataIF
    {
        public bool LoadFinished { get; set; } = false;
        public VideoData Front { get; set; }
        public VideoData Rear { get; set; }
        public ListData VideoListboxInfo { get; set; }
        private int loadCounter;
        private IVideoGroupIF groupIF;

        public async Task LoadDone(VideoData videoData)
        {
            if (NeedCancel)
                return;
            loadCounter++;
            // On the second call, if only one side has a width, the other copies its size and
            // rate; if neither does, both get 640×480 at 28 fps.
            if (loadCounter == 2)
            {
                await Front.calculateFrameSize();
                await Rear.calculateFrameSize();
                if(Rear.frameSize.Width == 0 && Front.frameSize.Width ==0)
                {
                    Rear.frameSize = new Size(640, 480);
                    Rear.frameRate = 28;
                    Front.frameSize = Rear.frameSize;
                    Front.frameRate = Rear.frameRate;
                } else if (Front.frameSize.Width == 0)
                {
                    Front.frameSize = Rear.frameSize;
                    Front.frameRate = Rear.frameRate;
                }
                else if (Rear.frameSize.Width == 0)
                {
                    Rear.frameSize = Front.frameSize;
                    Rear.frameRate = Front.frameRate;
                }
                LoadFinished = true;
                groupIF.VideoGroup_LoadDone(this);
            }
            else
            {
                await Rear.Build(this);
            }
        }

        internal async void MergeVideo(IVideoGroupIF videoGroupIF)
        {
            NeedCancel = false;
            LoadFinished = false;
            groupIF = videoGroupIF;
            loadCounter = 0;
            // Not awaited, so MergeVideo returns once the front build first yields; if Front.Build
            // returns early, LoadDone never runs and the rear is not built.
            Front.Build(this);
        }

        public bool NeedCancel { get; private set; } = false;

        internal void Cancel()
        {
            NeedCancel = true;
            Front.Cancel();
            Rear.Cancel();
        }

        public void MergeFileBroken(ListData file)
        {
            // loadCounter is still 0 only while the front list builds, so a broken file at that
            // point is reported as front.
            groupIF.MergeFileBroken(file, loadCounter == 0);
        }

        public interface IVideoGroupIF
        {
            void VideoGroup_LoadDone(VideoGroup videoGroup);
            void MergeFileBroken(ListData file, bool isFront);
        }
    }
}
