/*
 * Hosts a UWP MediaElement inside a WPF window, plays a video composition through it and maps
 * playback positions to the composition's clips. OnInitialized builds the element, turns off
 * autoplay and hooks its state, opened and failed events, which are passed on to videoPlayerIF
 * when it is set. ShowVideo must run before the clip, position and frame methods, because they
 * read video and its Composite. Clip lookups compare a position with each clip's
 * StartTimeInComposition. GetFrame renders the composition at a given time into raw BGRA8 bytes.
 */
using System;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Moto_DR_Player
{
    public class MSCUWPMediaElement : Microsoft.Toolkit.Wpf.UI.XamlHost.WindowsXamlHostBase
    {
        public MediaElement _mediaElement;
        public IMSCUWPMediaElementIF videoPlayerIF;
        public VideoData video { get; set; }
        public Grid grid;

        /// <summary>
        /// The child element is created from its type name and then installed with SetContent
        /// before it is cast and configured. AutoPlay is set to false, so a source loaded by
        /// ShowVideo waits for Play.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            ChildInternal = Microsoft.Toolkit.Win32.UI.XamlHost.UWPTypeFactory.CreateXamlContentByType("Windows.UI.Xaml.Controls.MediaElement");
            SetContent();
            _mediaElement = this.ChildInternal as MediaElement;
            _mediaElement.AutoPlay = false;
            _mediaElement.CurrentStateChanged += _mediaElement_CurrentStateChanged;
            _mediaElement.MediaOpened += _mediaElement_MediaOpened;
            _mediaElement.MediaFailed += _mediaElement_MediaFailed;
        }

        /// <summary>
        /// Only the Playing, Paused and Stopped states reach the callback; Closed, Opening and
        /// Buffering are only logged. The null-conditional calls skip the callback when ShowVideo
        /// has not yet set one.
        /// </summary>
        private void _mediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            switch (_mediaElement.CurrentState)
            {
                case MediaElementState.Closed:
                    Common.Log("MediaElementState.Closed");
                    break;
                case MediaElementState.Opening:

                    Common.Log("MediaElementState.Opening");
                    break;
                case MediaElementState.Buffering:

                    Common.Log("MediaElementState.Buffering");
                    break;
                case MediaElementState.Playing:
                    Common.Log("MediaElementState.Playing");
                    videoPlayerIF?.MSCUWPMediaElement_Play(this);

                    break;
                case MediaElementState.Paused:

                    Common.Log("MediaElementState.Paused");
                    videoPlayerIF?.MSCUWPMediaElement_Paused(this);
                    break;
                case MediaElementState.Stopped:
                    Common.Log("MediaElementState.Stopped");
                    videoPlayerIF?.MSCUWPMediaElement_Stopped(this);
                    break;
            }
        }

        /// <summary>
        /// Exceptions thrown by the callback are logged here and do not leave the event handler.
        /// </summary>
        private void _mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                videoPlayerIF?.MSCUWPMediaElement_LoadDone(this);
            }
            catch (System.Exception ex)
            {
                Common.Log(ex.Message);
            }
        }


        /// <summary>
        /// The element's ErrorMessage is passed to the callback, and exceptions from the callback
        /// are logged.
        /// </summary>
        private void _mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            try
            {
                videoPlayerIF?.MSCUWPMediaElement_Error(this, e.ErrorMessage);
            }
            catch (System.Exception ex)
            {
                Common.Log(ex.Message);
            }
        }
        public void cleanUP()
        {
        }

        /// <summary>
        /// The callback is stored before the source is set, so the opened and state events from
        /// this source reach the new callback. Each call uses a fresh source from GetNewSource.
        /// </summary>
        public void ShowVideo(VideoData video, IMSCUWPMediaElementIF mediaIF)
        {
            this.videoPlayerIF = mediaIF;
            this.video = video;
            _mediaElement.SetMediaStreamSource(video.GetNewSource());
        }

        /// <summary>
        /// Seeks to the start of clip videoNo and returns the position read back. For clips
        /// starting at 0 s, 10 s and 25 s, videoNo 2 gives 25 s. With no video or an index outside
        /// the clip list, TimeSpan.MinValue is returned and nothing moves.
        /// </summary>
        public System.TimeSpan SetVideoPositionToFile(int videoNo)
        {
            if (video != null && videoNo >= 0 && videoNo < video.Composite.Clips.Count)
            {
                MediaClip clip = video.Composite.Clips[videoNo];
                _mediaElement.Position = clip.StartTimeInComposition;
                return _mediaElement.Position;
            }
            return System.TimeSpan.MinValue;
        }
        public void Play()
        {
            _mediaElement.Play();
        }
        public void Pause()
        {
            _mediaElement.Pause();
        }
        public void Stop()
        {
            _mediaElement.Stop();
        }
        public void setMute(bool muted)
        {
            _mediaElement.IsMuted = muted;
        }


        /// <summary>
        /// Copies each clip's start and end in the composition onto the ListVideo entry at the same
        /// index. The loop runs over the clip count, so ListVideo must hold at least that many
        /// entries.
        /// </summary>
        public void UpdateClipToFENLEVELVideo()
        {
            int count = video.Composite.Clips.Count;
            for (int i = 0; i < count; i++)
            {
                video.ListVideo[i].StartAt = video.Composite.Clips[i].StartTimeInComposition;
                video.ListVideo[i].EndAt = video.Composite.Clips[i].EndTimeInComposition;
            }
        }



        /// <summary>
        /// The speed is applied directly as the playback rate.
        /// </summary>
        internal void Speed(double speed)
        {
            _mediaElement.PlaybackRate = speed;
        }

        public FENLEVELVideo GetVideoFromPosition()
        {
            return GetVideoFromPosition(_mediaElement.Position);
        }
        /// <summary>
        /// Returns null when the position falls in no clip or the index lies past the end of
        /// ListVideo.
        /// </summary>
        public FENLEVELVideo GetVideoFromPosition(System.TimeSpan position)
        {
            int idxClip = GetClipIndexFromPosition(position);
            if(idxClip == -1 || idxClip >= video.ListVideo.Count)
            {
                return null;
            }
            return video.ListVideo[idxClip];
        }

        public int GetClipIndexFromPosition()
        {
            return GetClipIndexFromPosition(_mediaElement.Position);
        }

        /// <summary>
        /// Returns the index just before the first clip that starts after the position, with both
        /// times truncated to whole milliseconds. Example: clips start at 0, 10000 and 25000 ms and
        /// the last ends at 40000 ms. A position of 12000 ms first finds clip 2 starting later and
        /// returns 1. A position of 40500 ms passes every start, but the last end is not later, so
        /// the result is -1. A position equal to a clip's start belongs to that clip. An empty clip
        /// list gives -1.
        /// </summary>
        public int GetClipIndexFromPosition(System.TimeSpan position)
        {
            if (video == null || video.Composite == null)
            {
                return -1;
            }

            System.Collections.Generic.IList<MediaClip> listClip = video.Composite.Clips;
            if (listClip.Count > 0)
            {
                int countItem = listClip.Count;
                for (int i = 0; i < countItem; i++)
                {
                    if ((int)position.TotalMilliseconds < (int)listClip[i].StartTimeInComposition.TotalMilliseconds)
                    {
                        return i - 1;
                    }
                }
                if (listClip[countItem - 1].EndTimeInComposition > position)
                {
                    return countItem - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Retourne le temps où commence le clip
        /// </summary>
        /// <param name="clipIdx"></param>
        /// <returns></returns>
        public System.TimeSpan GetStartTimeFromClip(int clipIdx)
        {
            // A clipIdx of -1, as returned by the position lookups, or one past the last clip
            // gives TimeSpan.Zero.
            if (clipIdx == -1 || clipIdx >= video.Composite.Clips.Count)
            {
                return System.TimeSpan.Zero;
            }
            return video.Composite.Clips[clipIdx].StartTimeInComposition;
        }


        /// <summary>
        /// Retourne le temps où fini le clip
        /// </summary>
        /// <param name="clipIdx"></param>
        /// <returns></returns>
        public System.TimeSpan GetEndTimeFromClip(int clipIdx)
        {
            // A clipIdx of -1 falls back to the full natural duration of the loaded media.
            if (clipIdx == -1)
            {
                return _mediaElement.NaturalDuration.TimeSpan;
            }
            return video.Composite.Clips[clipIdx].EndTimeInComposition;
        }

        /// <summary>
        /// The thumbnail is requested at frameSize, snapped to the nearest frame, and decoded at
        /// the same size into 8-bit BGRA with straight alpha. EXIF orientation and colour
        /// management are not applied. A 640x360 frame gives 640*360*4 = 921600 bytes.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> GetFrame(System.TimeSpan time)
        {
            IRandomAccessStream image;
            byte[] bytes;
            BitmapDecoder decoder;
            BitmapTransform transform;
            PixelDataProvider pixeldata;

            image = await video.Composite.GetThumbnailAsync(time, video.frameSize.Width, video.frameSize.Height, VideoFramePrecision.NearestFrame);

            try
            {
                decoder = await BitmapDecoder.CreateAsync(image);
                transform = new BitmapTransform()
                {
                    ScaledWidth = System.Convert.ToUInt32(video.frameSize.Width),
                    ScaledHeight = System.Convert.ToUInt32(video.frameSize.Height)
                };
                pixeldata = await decoder.GetPixelDataAsync(
                            BitmapPixelFormat.Bgra8,
                            BitmapAlphaMode.Straight,
                            transform,
                            ExifOrientationMode.IgnoreExifOrientation,
                            ColorManagementMode.DoNotColorManage
                );
            }
            finally
            {
                // The stream is disposed once the pixel data has been read from it, or when
                // decoding throws.
                image.Dispose();
            }

            // The pixel data was already read into the provider, so detaching works after the
            // stream is disposed.
            bytes = pixeldata.DetachPixelData();
            return bytes;
        }

        /// <summary>
        /// Captures the frame at the element's current playback position.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> GetFrame()
        {
            return await GetFrame(_mediaElement.Position);
        }
    }

}
