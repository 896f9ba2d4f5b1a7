/*
 * Builds one MediaComposition from an ordered list of recordings, using a black clip for each
 * entry marked empty and skipping files that fail to open. Build fills the composition and then
 * reports through the IVideoDataIF callback. calculateFrameSize then reads frame rate and size
 * from the first file that opened, and the preview and thumbnail streams are generated at that
 * size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Media.Editing;
using Windows.Storage;

namespace Moto_DR_Player
{
    public class VideoData
    {
        /// <summary>
        /// First non-empty entry whose file opened as a clip; calculateFrameSize reads its
        /// properties, and it stays null if no file opened.
        /// </summary>
        private FENLEVELVideo video_first_working;
        public MediaComposition Composite { get; set; }
        public List<FENLEVELVideo> ListVideo { get; set; }
        public bool IsFrontVideo { get; set; } = false;
        public System.Drawing.Size frameSize = new Size(0, 0);
        public double frameRate = 0;
        /// <summary>
        /// Set only by Cancel and never cleared in this class, so after a cancel every later Build
        /// returns at once.
        /// </summary>
        private bool _need_cancel;

        public VideoData()
        {
            ListVideo = new List<FENLEVELVideo>();
        }
        public async Task Build(IVideoDataIF videoDataIF)
        {
            // Returns without calling LoadDone, as do the cancel checks after each clip, which
            // also drop the partial composition; a caller waiting on the callback then hears
            // nothing.
            if (ListVideo.Count == 0 || _need_cancel)
                return;
            if (Composite != null)
            {
                Composite.Clips.Clear();
                Composite = null;
            }
            video_first_working = null;
            Composite = new MediaComposition();
            int max_count = ListVideo.Count;
            MediaClip media_clip = null;
            for (int i = 0; i < max_count; i++) {
                FENLEVELVideo mevideo = ListVideo[i];
                if (mevideo.IsEmptyVideo)
                {
                    double duration = 0;
                    try
                    {
                        if (mevideo.parseInfo != null && mevideo.parseInfo.properties != null) {
                            duration = mevideo.parseInfo.properties.Duration.TotalSeconds;
                        }
                    }catch(Exception) { }
                    // A placeholder whose duration is missing, unreadable or zero lasts 30
                    // seconds; errors while reading it are ignored and fall back the same way.
                    if (duration == 0) duration = 30;
                    media_clip = MediaClip.CreateFromColor(Windows.UI.Color.FromArgb(255, 0, 0, 0), TimeSpan.FromSeconds(duration));
                }
                else
                {
                    try
                    {
                        media_clip = await MediaClip.CreateFromFileAsync(mevideo.parseInfo.storage);
                        Console.WriteLine("CreateFromFileAsync: " + mevideo.parseInfo.storage.Path);
                        if (video_first_working == null) video_first_working = mevideo;
                    }
                    catch (Exception ex)
                    {
                        Common.Log("Build err clip " + ex.Message);
                        // The failing entry's Item goes to the callback, and the loop carries on
                        // with the next entry.
                        videoDataIF.MergeFileBroken(mevideo.Item);
                        // The clip of the previous file is not added again in this one's place.
                        media_clip = null;
                    }
                }
                if (media_clip != null)
                {
                    if (_need_cancel)
                    {
                        Composite.Clips.Clear();
                        Composite = null;
                        return;
                    }
                    try
                    {
                        // Every clip but the last loses the millisecond part of its trimmed
                        // duration from its end: a 60.4 s clip has Milliseconds 400, so 400 ×
                        // 10000 ticks (0.4 s) are trimmed, leaving 60 s.
                        if (i != (max_count - 1)) media_clip.TrimTimeFromEnd = new TimeSpan(media_clip.TrimmedDuration.Milliseconds * 10000);
                        Composite.Clips.Add(media_clip);
                    }
                    catch (Exception ex)
                    {
                        Common.Log("Build err clip " + ex.Message);
                    }
                }
                else
                {
                    if (_need_cancel)
                    {
                        Composite.Clips.Clear();
                        Composite = null;
                        return;
                    }
                }
            }
            // Reached only if no cancel was seen at the checks; the composition is complete even
            // when some files were skipped.
            await videoDataIF.LoadDone(this);
        }

        public async Task calculateFrameSize()
        {
            frameSize = new Size(0, 0);
            if (video_first_working == null)
                return;
            var storage = video_first_working.parseInfo.storage;
            var propertyNames = new List<string>();
            propertyNames.Add("System.Video.FrameRate");
            propertyNames.Add("System.Video.FrameHeight");
            propertyNames.Add("System.Video.FrameWidth");
            var propinfo = await storage.Properties.RetrievePropertiesAsync(propertyNames);
            var framerate_obj = propinfo["System.Video.FrameRate"];
            if (framerate_obj != null)
            {
                var fr = (uint) framerate_obj;
                // The property value is divided by 1000, so 30000 becomes 30.0 frames per second;
                // width and height come from the same result and are cast directly.
                frameRate = fr * 1.0 / 1000;
                var width = (uint)propinfo["System.Video.FrameWidth"];
                var height = (uint)propinfo["System.Video.FrameHeight"];
                frameSize = new System.Drawing.Size((int)width, (int)height);
            } else
            {
                // With no frame rate, only the rate gets a default of 28; the size stays 0×0, as
                // it also does when no file opened, for the caller to fill in.
                frameRate = 28;
            }
        }

        public void cleanUP()
        {
            foreach (FENLEVELVideo video in ListVideo) 
            {
                if(video.parseInfo != null) {
                    video.parseInfo.storage = null;
                    video.parseInfo.properties = null;
                }   
            }
            Composite.Clips.Clear();
            Composite = null;
        }

        public MediaStreamSource GetNewSource()
        {
            Common.Log("merge time ");
            return Composite.GeneratePreviewMediaStreamSource(frameSize.Width, frameSize.Height);
        }

        public MediaStreamSource GetThumbnailSource()
        {
            Common.Log("merge time ");
            // Thumbnail width is fixed at 100 and height follows the aspect ratio: 1920×1080 gives
            // about 1.78 and a height of 56, and the stream is generated at double that, 200×112.
            var rateSource = frameSize.Width * 1.0f / frameSize.Height;
            ThumbnailSize = new Size(100, (int)(100 / rateSource));
            return Composite.GeneratePreviewMediaStreamSource(ThumbnailSize.Width * 2, ThumbnailSize.Height * 2);
        }
        public Size ThumbnailSize { get; private set; }
        internal void Cancel()
        {
            _need_cancel = true;
        }

        public interface IVideoDataIF
        {
            Task LoadDone(VideoData videoData);
            void MergeFileBroken(ListData file);
        }
    }
}
