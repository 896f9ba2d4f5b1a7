/*
 * Plays a front and a rear video of one VideoGroup side by side and keeps them in step: every
 * seek, play, pause, stop, speed change and frame step is applied to the main player and then to
 * the sub player. A thread-pool timer, marshalled to the UI thread every 60 ms while playing,
 * moves the slider, refreshes the current clip index and, in one-file mode, stops at the end of
 * the current clip. Player callbacks (LoadDone, Play, Paused, Stopped, Error) and slider callbacks
 * drive the shared ScreenState (AppPlayState, CurrenVideoIndex, Speed, IsDragging) and report back
 * through _controllerIF. The players, popup and DataContext must be assigned before Load and
 * SwitchTo are called. Loading finishes only when both players have reported LoadDone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Moto_DR_Player.Properties;
using Windows.ApplicationModel;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml.Media;
using IUWPMediaElementIF = Moto_DR_Player.IMSCUWPMediaElementIF;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Controls;
using Windows.Media.Playback;
using System.Reactive.Subjects;
using Microsoft.Web.WebView2.Core;
using System.CodeDom;
using Windows.Web.UI;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml.Interop;

namespace Moto_DR_Player
{
    public class FENLEVELVideoController : IMSCUWPMediaElementIF, IMSCSliderPlayer_IF
    {
        /// <summary>
        /// Its callback, UpdateSliderTimer, is started by ResumeListenPosition with a 60 ms period
        /// and halted by PauseListenPosition.
        /// </summary>
        private System.Threading.Timer _playTimer;
        /// <summary>
        /// Set by Dispose and checked both before and after marshalling to the UI thread, because a
        /// tick already queued can still run after disposal.
        /// </summary>
        private bool isAppEnd = false;
        private ScreenState _screenState;
        public MSCUWPMediaElement playerMain;
        public MSCUWPMediaElement playerSub;
        public MSCUWPMediaPopup playerPopup;
        public System.Windows.Media.TranslateTransform translatePop;
        public IMSCVideoControllerIF _controllerIF;
        /// <summary>
        /// While true, the Paused and Stopped callbacks return without touching the play state.
        /// </summary>
        public bool _video_merge_need_to_cancel = false;
        /// <summary>
        /// Guards Capture, which awaits a frame and shows a modal dialog, against being entered a
        /// second time before it finishes.
        /// </summary>
        private bool _isCapturingFrame = false;
        /// <summary>
        /// Counts LoadDone callbacks from the two players; loading completes at 2. SwitchTo, Reset
        /// and Swap put it back to 0.
        /// </summary>
        private int _load_done_counter = 0;
        /// <summary>
        /// Counts timer ticks so the clip index is refreshed on every third tick only, about every
        /// 180 ms at the 60 ms period.
        /// </summary>
        private int _slowdownUpdateClipIndex = 0;
        public bool isBusyLoading = false;
        /// <summary>
        /// True only between a drag start during playback and the drag end, so the pause caused by
        /// the drag is not treated as a user pause.
        /// </summary>
        private bool _isDraggingSlider;
        /// <summary>
        /// Set when a drag ends past the playable length (duration minus 50 ms). Play then seeks to
        /// the stored resume point, or to zero when that point is MinValue.
        /// </summary>
        private bool _drag_out_of_length;
        /// <summary>
        /// Play state captured at drag start; Slider_DragEnd resumes playback only when it was
        /// PLAY.
        /// </summary>
        private PlayState _state_when_starting_drag;
        /// <summary>
        /// Checked inside the tick as well as stopping the timer, since a tick may already be
        /// queued on the UI thread when PauseListenPosition runs.
        /// </summary>
        private bool _isTimerRunning;


        /// <summary>
        /// The setter removes the handler before adding it, so assigning the same ScreenState twice
        /// still leaves a single subscription.
        /// </summary>
        public ScreenState DataContext
        {
            get { return this._screenState; }
            set
            {
                this._screenState = value;
                this._screenState.PropertyChanged -= DataContext_PropertyChanged;
                this._screenState.PropertyChanged += DataContext_PropertyChanged;
            }
        }
        /// <summary>
        /// Set by PauseTemporary. While it is set, PlayIfNeeded resumes and the Paused callback
        /// leaves the app state alone. Stop and SwitchTo clear it.
        /// </summary>
        public bool IsPauseTemporary { get; set; } = false;
        /// <summary>
        /// Where Play seeks to when starting from STOP. TimeSpan.MinValue means keep the current
        /// position, which UpdatePos1File sets outside one-file mode.
        /// </summary>
        private TimeSpan _positionToPlayAtStopState = System.TimeSpan.FromSeconds(0);
        /// <summary>
        /// End of the current clip in one-file mode; MaxValue disables the automatic stop in
        /// UpdateSliderTimer.
        /// </summary>
        private TimeSpan _videoNeedStopAt = TimeSpan.MaxValue;
        public FENLEVELZoomDragHelper zoomDragHelper = new FENLEVELZoomDragHelper();
        public List<VideoGroup> Videos = new List<VideoGroup>();
        /// <summary>
        /// Throttled for 1 s, so a burst of errors from both players is reported once, with the
        /// last message, after things have been quiet for a second.
        /// </summary>
        private Subject<string> _throttleErrorVideo = new Subject<string>();
        /// <summary>
        /// Slider_Clicked ignores clicks that arrive within 300 ms after this time.
        /// </summary>
        public DateTime ChangeSpeedAt = DateTime.Now;
        /// <summary>
        /// Position at which the controller itself stopped playback; MinValue means none.
        /// UpdatePos1File compares against it, and MSCUWPMediaElement_Stopped restores it after an
        /// out-of-range drag.
        /// </summary>
        private TimeSpan _pos_when_stop_by_app = TimeSpan.MinValue;
        /// <summary>
        /// -1 means no drag. Otherwise it holds the slider value in seconds, which GetCurrentSecond
        /// returns so the display follows the thumb while the players stay put.
        /// </summary>
        private double draggingPos = -1;

        public FENLEVELVideoController()
        {
            if (this._playTimer != null)
            {
                this._playTimer.Dispose();
                this._playTimer = null;
            }
            // Created with no due time, so it does not fire until ResumeListenPosition starts it.
            this._playTimer = new System.Threading.Timer(UpdateSliderTimer);
            // Forwards a throttled error to the controller and clears the busy flag so a failed
            // load does not leave the controller marked as loading.
            this._throttleErrorVideo.Throttle(TimeSpan.FromMilliseconds(1000)).Subscribe(videoErrorMessage =>
            {
                this.isBusyLoading = false;
                this._controllerIF.VideoError(videoErrorMessage);
            });
        }

        /// <summary>
        /// Must run after playerPopup is assigned, since it subscribes to the popup's load event.
        /// </summary>
        public void Load()
        {
            playerPopup.LoadDone += PlayerPopup_LoadDone;
        }
        public void Reset()
        {
            this.isBusyLoading = false;
            this._load_done_counter = 0;
            this._positionToPlayAtStopState = TimeSpan.FromSeconds(0);
            this._videoNeedStopAt = TimeSpan.MaxValue;
            this._isCapturingFrame = false;
        }

        /// <summary>
        /// Once the popup's media has loaded, re-applies the popup's stored Position to it, but
        /// only while the popup is visible.
        /// </summary>
        private void PlayerPopup_LoadDone(object sender, EventArgs e)
        {
            if (this.playerPopup.Visibility == Visibility.Visible)
                this.playerPopup._mediaElement.Position = this.playerPopup.Position;
        }
        /// <summary>
        /// Recomputes the resume point while stopped. In one-file mode, it is changed only if the
        /// main player still sits where the controller stopped it or within the last 60 ms of the
        /// composition; it then becomes the start of the clip that just ended. Otherwise it becomes
        /// MinValue, so Play keeps the current position.
        /// </summary>
        public void UpdatePos1File()
        {
            if (this._screenState.AppPlayState != PlayState.STOP)
            {
                return;
            }
            if (OneFileOnly)
            {
                if (this.playerMain._mediaElement.Position == this._pos_when_stop_by_app ||
                this.playerMain._mediaElement.Position > this.playerMain._mediaElement.NaturalDuration.TimeSpan.Subtract(TimeSpan.FromMilliseconds(60)))
                {
                    this._positionToPlayAtStopState = this.GetPosForOneFile();
                }
            }
            else
            {
                this._positionToPlayAtStopState = TimeSpan.MinValue;
            }
        }

        /// <summary>
        /// Stops the timer first so no tick runs in between, then pauses both players rather than
        /// stopping them, marks STOP, hides both and notifies the controller. It does not move the
        /// position; callers set it afterwards.
        /// </summary>
        private void stop_for_onefile()
        {
            Common.Log("Pause video because of play 1 file only ");
            this.PauseListenPosition();
            this.Pause();
            this._screenState.AppPlayState = PlayState.STOP;
            this.playerMain.Visibility = Visibility.Collapsed;
            this.playerSub.Visibility = Visibility.Collapsed;
            this._controllerIF.VideoStopped();
        }

        /// <summary>
        /// Runs on a thread-pool thread and does its work on the UI thread. Each tick either
        /// performs the one-file stop or advances the clip index and slider.
        /// </summary>
        private void UpdateSliderTimer(object state)
        {
            if (this.isAppEnd)
            {
                return;
            }
            Common.runOnUIThread(() =>
            {
                if (this.isAppEnd)
                {
                    return;
                }
                if (!_isTimerRunning)
                {
                    return;
                }
                // Stops 200 ms early. For example, with a clip ending at 60 s, playback is stopped
                // once the main position passes 59.8 s.
                if (OneFileOnly && playerMain._mediaElement.Position + TimeSpan.FromMilliseconds(200) > this._videoNeedStopAt)
                {
                    stop_for_onefile();

                    // Recorded so UpdatePos1File recognises that playback is still at the
                    // controller's own stop point.
                    _pos_when_stop_by_app = playerMain._mediaElement.Position;
                    this._positionToPlayAtStopState = this.GetPosForOneFile();
                    Common.Log("Position to play again when pressing play: " + _positionToPlayAtStopState.ToString());
                    return;
                }
                this._slowdownUpdateClipIndex++;
                if (this._slowdownUpdateClipIndex >= 3)
                {
                    this._slowdownUpdateClipIndex = 0;
                    UpdateClipIndex();
                }
                this._controllerIF.UpdateSliderPos();

            });
        }

        /// <summary>
        /// A due time of -1 halts the timer before it is disposed.
        /// </summary>
        public void Dispose()
        {
            this.isAppEnd = true;
            if (this._playTimer != null)
            {
                this._playTimer.Change(-1, 100);
                this._playTimer.Dispose();
            }
        }

        /// <summary>
        /// Clears the drag, stop and one-file state, marks the controller busy and loads the front
        /// video into the main player and the rear video into the sub player. Completion arrives
        /// later, through two MSCUWPMediaElement_LoadDone calls. An exception clears the busy flag
        /// and returns false.
        /// </summary>
        public bool SwitchTo(VideoGroup video, IMSCVideoControllerIF controllerIF)
        {
            try
            {
                _drag_out_of_length = false;
                _isDraggingSlider = false;
                _positionToPlayAtStopState = TimeSpan.FromSeconds(0);
                _videoNeedStopAt = TimeSpan.MaxValue;
                this._load_done_counter = 0;
                this.IsPauseTemporary = false;       
                this.isBusyLoading = true;
                this._controllerIF = controllerIF;
                this.playerMain.ShowVideo(video.Front, this);
                this.playerSub.ShowVideo(video.Rear, this);
            }
            catch (Exception e)
            {
                Common.Log("err:" + e.Message);
                this.isBusyLoading = false;
                return false;
            }
            return true;

        }

        public bool IsPlayingMainPlayer()
        {
            bool res = false;
            if (MediaElementState.Playing == this.playerMain._mediaElement.CurrentState)
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Opening and Buffering count as stopped here, as well as Stopped and Closed.
        /// </summary>
        public bool IsStoppedMainPlayer()
        {
            bool res = false;
            if (MediaElementState.Stopped == this.playerMain._mediaElement.CurrentState || MediaElementState.Closed == this.playerMain._mediaElement.CurrentState
                || MediaElementState.Opening == this.playerMain._mediaElement.CurrentState || this.playerMain._mediaElement.CurrentState == MediaElementState.Buffering)
            {
                res = true;
            }
            return res;
        }

        public bool IsPausedMainPlayer()
        {
            bool res = false;
            if (MediaElementState.Paused == this.playerMain._mediaElement.CurrentState)
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Seconds into the current clip: the composition position minus the clip's start. For
        /// example, 75 s in a clip starting at 60 s gives 15. During a drag it uses the slider
        /// value.
        /// </summary>
        public double GetCurrentFileSecond()
        {
            TimeSpan startTime = this.playerMain.GetStartTimeFromClip(this._screenState.CurrenVideoIndex);
            return this.GetCurrentSecond() - startTime.TotalSeconds;
        }

        public int GetVideoIndex()
        {
            return this._screenState.CurrenVideoIndex;
        }

        /// <summary>
        /// Clears the load counter so the next pair of LoadDone callbacks completes a load.
        /// </summary>
        public void Swap()
        {
            this._load_done_counter = 0;
        }
        public bool OneFileOnly { get; set; } = false;

        /// <summary>
        /// Shows both players. When starting from STOP or after an out-of-range drag, it seeks both
        /// to the resume point, or to zero if that point is MinValue after such a drag. Otherwise
        /// it continues from the current position. It then fixes the one-file stop point, starts
        /// both players, reapplies the speed and restarts the timer.
        /// </summary>
        public void Play()
        {
            if (this.playerMain.Visibility != Visibility.Visible)
            {
                this.playerMain.Visibility = Visibility.Visible;
                this.playerSub.Visibility = Visibility.Visible;
            }

            if (this._screenState.AppPlayState == PlayState.STOP || _drag_out_of_length)
            {
                // From stop state, we need to check if need to play the 1 file only
                if (this._positionToPlayAtStopState != TimeSpan.MinValue)
                {
                    Common.Log("Position to play_POS: " + this._positionToPlayAtStopState.ToString());
                    this.playerMain._mediaElement.Position = this._positionToPlayAtStopState;
                    this.playerSub._mediaElement.Position = this._positionToPlayAtStopState;
                }
                else if (_drag_out_of_length)
                {
                    Common.Log("Position to play_ZERO: " + TimeSpan.Zero.ToString());
                    playerMain._mediaElement.Position = TimeSpan.Zero;
                    playerSub._mediaElement.Position = TimeSpan.Zero;
                }

            }
            else
            {
                Common.Log("Position to play_CURRENT: " + this.playerMain._mediaElement.Position.ToString());

            }

            // Runs after any seek, so the stop point is the end of the clip at the new position.
            this.UpdatePlayOneFile();
            Common.Log("REQUEST PLAY");
            this.playerMain.Play();
            this.playerSub.Play();
            _drag_out_of_length = false;
            // Clears the stop marker so UpdatePos1File no longer treats this position as a
            // controller stop.
            this._pos_when_stop_by_app = TimeSpan.MinValue;
            this.Speed(this._screenState.Speed);
            this.ResumeListenPosition();
            DumpVideoInfo();
        }

        /// <summary>
        /// In one-file mode with a video loaded, the stop point becomes the end of the clip under
        /// the main position; otherwise the automatic stop is disabled.
        /// </summary>
        public void UpdatePlayOneFile()
        {
            if (OneFileOnly && playerMain.video != null)
            {
                _videoNeedStopAt = playerMain.GetEndTimeFromClip(playerMain.GetClipIndexFromPosition());
            }
            else
            {
                _videoNeedStopAt = TimeSpan.MaxValue;
            }
        }

        public void Pause()
        {
            Common.Log("Pause MAIN POS: " + this.playerMain._mediaElement.Position.ToString());
            this.playerMain.Pause();
            this.playerSub.Pause();
        }
        

        /// <summary>
        /// Pauses and marks the pause as temporary, so PlayIfNeeded can resume it later.
        /// </summary>
        public void PauseTemporary()
        {
            this.IsPauseTemporary = true;
            this.Pause();
        }

        public void PlayIfNeeded()
        {
            if (this.IsPauseTemporary)
            {
                this.Play();
            }
        }

        public void Stop()
        {
            Stop(false);
        }

        /// <summary>
        /// Stop video
        /// </summary>
        /// <param name="from_dragging">True, is stopping from dragging slider</param>
        public void Stop(bool from_dragging)
        {
            // With no videos this does nothing, and the timer is not touched.
            if (this.Videos.Count == 0)
            {
                return;
            }
            this.PauseListenPosition();

            this.IsPauseTemporary = false;
            
            // One-file mode pauses instead of stopping and rewinds both players to the start of
            // the clip that holds the stop point. The slider is moved there too.
            if (OneFileOnly)
            {

                stop_for_onefile();

                TimeSpan new_pos = GetPosForOneFile();

                this._drag_out_of_length = false;
                playerMain._mediaElement.Position = new_pos;
                playerSub._mediaElement.Position = new_pos;
                _positionToPlayAtStopState = new_pos;

                _pos_when_stop_by_app = playerMain._mediaElement.Position;
                Common.Log("Position to play again & media pos is: " + _positionToPlayAtStopState.ToString());
                _controllerIF.UpdateSliderPos(new_pos.TotalSeconds);
                return;
            }


            // Read before the players are stopped, so a drag-triggered stop can put this position
            // back.
            TimeSpan previous_pos = playerMain._mediaElement.Position;
            playerMain.Stop();
            playerSub.Stop();

            TimeSpan new_pos2 = TimeSpan.Zero;
            // A stop caused by dragging past the end keeps the dragged position, so
            // MSCUWPMediaElement_Stopped can restore it. A normal stop rewinds to zero and clears
            // the drag flag.
            if (from_dragging)
                new_pos2 = previous_pos;
            else
                _drag_out_of_length = false;

            playerMain._mediaElement.Position = new_pos2;
            playerSub._mediaElement.Position = new_pos2;
            _pos_when_stop_by_app = new_pos2;


            this._controllerIF.UpdateSliderPos(new_pos2.TotalSeconds);
            // Zero is not MinValue, so the next Play from this state seeks both players to zero.
            _positionToPlayAtStopState = TimeSpan.Zero;
            this.UpdateClipIndex(new_pos2);
            this._controllerIF.VideoStopped();

        }

        /// <summary>
        /// Swaps roles: the old main becomes the sub. Both callback links are cleared, then only
        /// the player the controller reports as main gets this controller, so only one player
        /// raises events.
        /// </summary>
        public void SetMainPlayerTo(MSCUWPMediaElement mediaMain)
        {
            if (this.playerMain == mediaMain)
            {
                return;
            }

            this.playerSub = this.playerMain;
            this.playerMain = mediaMain;
            this.playerSub.videoPlayerIF = null;
            this.playerMain.videoPlayerIF = null;

            this._controllerIF.GetMainMedia().videoPlayerIF = this;
        }

        /// <summary>
        /// Toggles the muted flag and applies it to whichever player shows the front video, not
        /// necessarily the main one.
        /// </summary>
        internal void MuteSwitch()
        {
            
            this._screenState.Muted = !this._screenState.Muted;
            MSCUWPMediaElement mediaMain = this.playerMain.video.IsFrontVideo ? this.playerMain : this.playerSub;
            mediaMain.setMute(this._screenState.Muted);


        }

        /// <summary>
        /// Milliseconds per frame, for example 1000 / 30 = 33.3 ms at 30 fps.
        /// </summary>
        public float TimeForOneFrameOfVideo()
        {
            return (float)(1000.0f / playerMain.video.frameRate);
        }

        /// <summary>
        /// Steps forward by one frame plus additionTime milliseconds. At 30 fps with additionTime 0
        /// the step is 33.3 ms. The main player is moved only when the result is within its natural
        /// duration.
        /// </summary>
        public void NextFrame(int additionTime)
        {
            Common.Log("MAIN POS: " + this.playerMain._mediaElement.Position.ToString());
            float timePerFrameOfVideo = this.TimeForOneFrameOfVideo();
            TimeSpan pos = this.playerMain._mediaElement.Position;
            pos += TimeSpan.FromMilliseconds(timePerFrameOfVideo + additionTime);
            if (pos <= playerMain._mediaElement.NaturalDuration)
            {
                this.playerMain._mediaElement.Position = pos;
                Common.Log("NEW MAIN POS: " + this.playerMain._mediaElement.Position.ToString());
            }
            this.playerSub._mediaElement.Position = pos;




            this.UpdateClipIndex();
            this._controllerIF.UpdateSliderPos();
        }

        /// <summary>
        /// Steps back by one frame plus additionTime milliseconds, clamped at zero. For example, 20
        /// ms at 30 fps becomes 0.
        /// </summary>
        public void PrevFrame(int additionTime)
        {
            float timePerFrameOfVideo = (float)(1000.0f / playerMain.video.frameRate);
            TimeSpan pos = this.playerMain._mediaElement.Position;
            pos -= TimeSpan.FromMilliseconds(timePerFrameOfVideo + additionTime);
            if (pos < TimeSpan.Zero)
            {
                pos = TimeSpan.Zero;
            }

            this.playerMain._mediaElement.Position = pos;
            this.playerSub._mediaElement.Position = pos;
            this.UpdateClipIndex();
            this._controllerIF.UpdateSliderPos();
        }

        /// <summary>
        /// Play video in speed 
        /// </summary>
        internal void Speed(double speed)
        {
            // Sets the rate on both players and stores it, so Play can reapply it after a restart.
            this.playerMain.Speed(speed);
            this.playerSub.Speed(speed);
            this._screenState.Speed = speed;
        }
        /// <summary>
        /// Jumps both players to the start of the clip at videoIndex; an out-of-range index is
        /// ignored. The new position also becomes the resume point from STOP.
        /// </summary>
        public void DirectFile(int videoIndex)
        {
            if (videoIndex >= 0 && videoIndex < this._screenState.NumberOfVideos)
            {
                this._videoNeedStopAt = TimeSpan.MaxValue;
                this._screenState.CurrenVideoIndex = videoIndex;
                this.playerMain.SetVideoPositionToFile(this._screenState.CurrenVideoIndex);
                this.playerSub.SetVideoPositionToFile(this._screenState.CurrenVideoIndex);
                this.UpdatePlayOneFile();
                this._controllerIF.UpdateSliderPos();
                this._positionToPlayAtStopState = this.playerMain._mediaElement.Position;
            }
        }

        /// <summary>
        /// Does nothing at the last clip. If the main player's seek returns MinValue the sub player
        /// is left alone; otherwise both move to the next clip and the stop point, slider, clip
        /// index and resume point follow.
        /// </summary>
        internal void NextFile()
        {
            if (this._screenState.CurrenVideoIndex >= this._screenState.NumberOfVideos - 1)
            {
                return;
            }
            TimeSpan pos = this.playerMain.SetVideoPositionToFile(this._screenState.CurrenVideoIndex + 1);
            if (pos != TimeSpan.MinValue)
            {
                this._videoNeedStopAt = TimeSpan.MaxValue;
                this.playerSub.SetVideoPositionToFile(this._screenState.CurrenVideoIndex + 1);
                this.UpdatePlayOneFile();
                this._controllerIF.UpdateSliderPos();
                this.UpdateClipIndex();
                this._positionToPlayAtStopState = this.playerMain._mediaElement.Position;
            }
        }

        /// <summary>
        /// Mirror of NextFile: does nothing at the first clip and moves both players to the
        /// previous clip's start.
        /// </summary>
        internal void PrevFile()
        {
            if (this._screenState.CurrenVideoIndex <= 0)
            {
                return;
            }
            TimeSpan pos = this.playerMain.SetVideoPositionToFile(this._screenState.CurrenVideoIndex - 1);
            if (pos != TimeSpan.MinValue)
            {
                this._videoNeedStopAt = TimeSpan.MaxValue;
                this.playerSub.SetVideoPositionToFile(this._screenState.CurrenVideoIndex - 1);
                this.UpdatePlayOneFile();
                this._controllerIF.UpdateSliderPos();
                this.UpdateClipIndex();
                this._positionToPlayAtStopState = this.playerMain._mediaElement.Position;
            }
        }

        public void ZoomDragEnable(bool enable)
        {
            zoomDragHelper.Enabled = enable;
        }

        public void ZoomDragFor(Grid g, MSCUWPMediaElement mediaElement, System.Windows.Media.TranslateTransform translate)
        {
            zoomDragHelper.supportFor(g, mediaElement, translate);
        }

        /// <summary>
        /// Returns 0 while the main player's duration is not yet known.
        /// </summary>
        public double GetTotalSecond()
        {
            if (!this.playerMain._mediaElement.NaturalDuration.HasTimeSpan)
            {
                return 0;
            }
            return this.playerMain._mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
        }

        public double GetCurrentSecond()
        {
            if (draggingPos != -1)
            {
                return draggingPos;
            }
            return this.playerMain._mediaElement.Position.TotalSeconds;
        }

        /// <summary>
        /// Pauses if playing, builds a file name from the clip and the offset within it, and asks
        /// where to save. On confirmation it grabs the raw frame at the current position, saves it
        /// as JPEG and remembers the folder. Playback resumes only if it was playing before.
        /// </summary>
        public async void Capture()
        {
            if (this._isCapturingFrame)
            {
                return;
            }
            this._isCapturingFrame = true;
            PlayState curPlayState = this._screenState.AppPlayState;
            if (curPlayState == PlayState.PLAY)
            {
                this.Pause();
            }
            
            MSCUWPMediaElement currentMainPlayer = this.playerMain;

            // -1 means the position lies in no clip; the flag is cleared so a later capture can
            // still run.
            int index = currentMainPlayer.GetClipIndexFromPosition();
            if (index == -1)
            {
                this._isCapturingFrame = false;
                return;
            }
            string prefix = string.Empty;
            ListData itemInVideo = currentMainPlayer.video.ListVideo[index].Item;
            MediaClip clip = currentMainPlayer.video.Composite.Clips[index];
            // Any other Select value leaves the prefix empty.
            switch (itemInVideo.Select)
            {
                case VideoType.Always:
                    prefix = "N";
                    break;
                case VideoType.Impact:
                    prefix = "E";
                    break;
                case VideoType.Manual:
                    prefix = "M";
                    break;
            }
            bool isFrontVideo = currentMainPlayer.video.IsFrontVideo;
            var timeInFile = currentMainPlayer._mediaElement.Position - clip.StartTimeInComposition;
            string partFileName = $"_{prefix}_{(int)timeInFile.TotalMilliseconds:D9}.jpg";
            string defaultFileName = $"{(isFrontVideo ? "F" : "R")}_{itemInVideo.FileName}{partFileName}";

            string snapFolder = Settings.Default.SnapFolder;
            // Falls back to the user's Pictures folder when no folder has been remembered yet.
            if (String.IsNullOrEmpty(snapFolder))
            {
                snapFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            SaveFileDialog dlg = new SaveFileDialog
            {
                FileName = defaultFileName,
                Title = Properties.Resources.SnapSave,
                Filter = Properties.Resources.SnapFilter,
                InitialDirectory = snapFolder
                
            };

            if (dlg.ShowDialog() == true)
            {
                TimeSpan timeSpan = currentMainPlayer._mediaElement.Position;
                var bytesFrame = await currentMainPlayer.GetFrame(timeSpan);
                // The frame comes back as raw BGRA bytes and is wrapped using the video's frame
                // size before JPEG encoding.
                using var bitmap = Common.ImageFromRawBgraArray(bytesFrame, currentMainPlayer.video.frameSize.Width, currentMainPlayer.video.frameSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                bitmap.Save(dlg.FileName, ImageFormat.Jpeg);

                Settings.Default.SnapFolder = System.IO.Path.GetDirectoryName(dlg.FileName);

            }

            if (curPlayState == PlayState.PLAY)
            {
                // The state is restored before Play, so Play does not take its STOP branch and
                // seek.
                this._screenState.AppPlayState = curPlayState;
                this.Play();
            }

            this._isCapturingFrame = false;

        }

        /// <summary>
        /// Called by each player. On the second call it resets the counter, records the clip count,
        /// selects clip 0 and clears the busy flag. It also detaches and mutes the sub player, so
        /// only the main player sends events and plays audio. Finally it notifies the controller,
        /// builds the thumbnail source and sizes the popup.
        /// </summary>
        public void MSCUWPMediaElement_LoadDone(MSCUWPMediaElement video)
        {
            this._load_done_counter++;
            Common.Log("MSCUWPMediaElement_LoadDone");
            if (this._load_done_counter == 2)
            {
                this._load_done_counter = 0;
                this._screenState.NumberOfVideos = this.playerMain.video.Composite.Clips.Count;
                this._screenState.CurrenVideoIndex = 0;
                this.isBusyLoading = false;
                this.playerMain.UpdateClipToFENLEVELVideo();
                this.playerSub.UpdateClipToFENLEVELVideo();
                this.playerSub.videoPlayerIF = null;  
                this.playerSub.setMute(true);
                this._controllerIF.LoadVideoFinish();
                this.BuildNewThumbnail();
                this.playerPopup.Width = this.playerMain.video.ThumbnailSize.Width;
                this.playerPopup.Height = this.playerMain.video.ThumbnailSize.Height;
                MainWindow.main._cover.Sync();
            }
        }

        /// <summary>
        /// The popup plays the thumbnail stream of the main video and starts at the main player's
        /// current position.
        /// </summary>
        public void BuildNewThumbnail()
        {
            this.playerPopup._mediaElement.SetMediaStreamSource(this.playerMain.video.GetThumbnailSource());
            this.playerPopup._mediaElement.Position = this.playerMain._mediaElement.Position;
        }

        /// <summary>
        /// Empties the video list and unloads the popup's media by stopping it and clearing its
        /// source.
        /// </summary>
        public void cleanUP()
        {
            this.Videos.Clear();
            this.playerPopup._mediaElement.Stop();
            this.playerPopup._mediaElement.Source = null;
            this.playerPopup._mediaElement.ClearValue(Windows.UI.Xaml.Controls.MediaElement.SourceProperty);
        }

        /// <summary>
        /// Events from any player other than the controller's main media are ignored. Playing also
        /// ends any drag display and restarts the timer.
        /// </summary>
        public void MSCUWPMediaElement_Play(MSCUWPMediaElement video)
        {
            if (video != this._controllerIF.GetMainMedia())
            {
                return;
            }
            this._screenState.AppPlayState = PlayState.PLAY;
            this._screenState.IsDragging = false;
            Common.Log("MSCUWPMediaElement_Play POS " + this.GetCurrentSecond().ToString());
            this.ResumeListenPosition();
        }

        /// <summary>
        /// Ignored for non-main players, during a slider drag, while a merge cancel is pending and
        /// for temporary pauses. At or past the total length, the pause becomes STOP with the
        /// resume point at the clip start in one-file mode, or zero otherwise. Before the end it
        /// becomes PAUSE, unless the app is already in STOP.
        /// </summary>
        public void MSCUWPMediaElement_Paused(MSCUWPMediaElement video)
        {
            if (video != this._controllerIF.GetMainMedia() || _isDraggingSlider || _video_merge_need_to_cancel)
            {
                return;
            }

            Common.Log("MSCUWPMediaElement_Paused ");
            if (IsPauseTemporary)
            {
                return;
            }
            Common.Log("REAL Pause MAIN POS: " + this.playerMain._mediaElement.Position.ToString());
            
            if (this.GetCurrentSecond() >= this.GetTotalSecond())
            {
                Common.Log("CHANGE TO  STOP");
                // reach end
                this._screenState.AppPlayState = PlayState.STOP;
                this._controllerIF.VideoStopped();
                this._positionToPlayAtStopState = OneFileOnly ? GetPosForOneFile() : System.TimeSpan.FromSeconds(0);
            }
            else if (_screenState.AppPlayState != PlayState.STOP)
            {
                // pause by user
                Common.Log("CHANGE TO  PAUSE");
                this._screenState.AppPlayState = PlayState.PAUSE;
            }
            this.PauseListenPosition();
        }

        /// <summary>
        /// Marks STOP and halts the timer. After an out-of-range drag, it puts both players back at
        /// the position recorded by Stop.
        /// </summary>
        public void MSCUWPMediaElement_Stopped(MSCUWPMediaElement video)
        {
            if (video != this._controllerIF.GetMainMedia() || _video_merge_need_to_cancel)
            {
                return;
            }
            this._screenState.AppPlayState = PlayState.STOP;
            Common.Log("MSCUWPMediaElement_Stopped POS " + this.GetCurrentSecond().ToString());
            this.PauseListenPosition();

            if (this._drag_out_of_length)
            {
                playerMain._mediaElement.Position = _pos_when_stop_by_app;
                playerSub._mediaElement.Position = _pos_when_stop_by_app;

            }
            this._controllerIF.VideoStopped();

        }
        /// <summary>
        /// Finds the clip containing the point 1 s before the stop point and returns its start. For
        /// example, a stop point of 120 s looks up 119 s; if that clip starts at 60 s, the result
        /// is 60 s. A negative lookup falls back to the first clip.
        /// </summary>
        private TimeSpan GetPosForOneFile()
        {
            int index = playerMain.GetClipIndexFromPosition(_videoNeedStopAt.Subtract(TimeSpan.FromSeconds(1)));
            if (index < 0)
            {
                index = 0;
            }
            return playerMain.GetStartTimeFromClip(index);
        }

        /// <summary>
        /// A null message is dropped; others pass through the 1 s throttle before reaching the
        /// controller.
        /// </summary>
        public void MSCUWPMediaElement_Error(MSCUWPMediaElement video, string message)
        {
            if (message != null)
            {
                this._throttleErrorVideo.OnNext(message);
            }
        }

        

        /// <summary>
        /// Returns false for clicks within 300 ms of a speed change. Otherwise it seeks both
        /// players to the clicked second, which also becomes the resume point from STOP, then
        /// refreshes the stop point and clip index and notifies the controller.
        /// </summary>
        public bool Slider_Clicked(FENLEVELSliderPlayer slider)
        {
            if ((DateTime.Now - this.ChangeSpeedAt).TotalMilliseconds < 300)
            {
                Common.Log("too fast, skip");
                return false;
            }
            Common.Log("Slider_Clicked " + slider.CurrentItem.ToString());
            this._videoNeedStopAt = TimeSpan.MaxValue;
            this.playerMain._mediaElement.Position = TimeSpan.FromSeconds(slider.CurrentItem);
            this.playerSub._mediaElement.Position = TimeSpan.FromSeconds(slider.CurrentItem);
            this._positionToPlayAtStopState = TimeSpan.FromSeconds(slider.CurrentItem);
            this.UpdatePlayOneFile();
            this.UpdateClipIndex();
            this._controllerIF.SliderUserOp();
            return true;
        }

        public void Slider_DragStart(FENLEVELSliderPlayer slider)
        {
            Common.Log("Slider_DragStart " + slider.CurrentItem.ToString());
            this._state_when_starting_drag = this._screenState.AppPlayState;
            // The one-file stop is disabled during a drag so the timer cannot stop playback
            // mid-drag; DragEnd recomputes it.
            this._videoNeedStopAt = TimeSpan.MaxValue;
            if (this._screenState.AppPlayState == PlayState.PLAY)
            {
                // Set before the pause, so MSCUWPMediaElement_Paused leaves the app state alone.
                this._isDraggingSlider = true;
                this.Pause();
                this.PauseListenPosition();
            }
            this._screenState.IsDragging = true;
        }

        /// <summary>
        /// Tracks the thumb without seeking: GetCurrentSecond reports the slider value, and the
        /// clip index is taken from it after clamping to duration minus 50 ms.
        /// </summary>
        public void Slider_DragContinue(FENLEVELSliderPlayer slider)
        {
            this.draggingPos = slider.CurrentItem;
            TimeSpan total = playerMain._mediaElement.NaturalDuration.TimeSpan.Subtract(TimeSpan.FromMilliseconds(50));
            TimeSpan tmpPos = TimeSpan.FromSeconds(slider.CurrentItem);
            if (tmpPos > total)
                tmpPos = total;
            this.UpdateClipIndex(tmpPos);
        }

        /// <summary>
        /// Clamps the target to duration minus 50 ms. For example, with a 120 s duration and the
        /// slider at 125 s, the target becomes 119.95 s and is flagged out of range. If playback
        /// was running, it then stops via Stop(true) and shows 119.95 on the slider. Otherwise only
        /// the resume point is set. With isDragOutOfBound the players are not moved and the
        /// controller is not told of a user operation.
        /// </summary>
        public void Slider_DragEnd(FENLEVELSliderPlayer slider, bool isDragOutOfBound)
        {
            bool playBeforeDragging = _state_when_starting_drag == PlayState.PLAY;
            // Called before the position changes, so the stop point still refers to the old clip;
            // the later Play or second call recomputes it.
            UpdatePlayOneFile();
            this._isDraggingSlider = false;

            Common.Log("Slider_DragEnd " + slider.CurrentItem.ToString());
            draggingPos = -1;
            TimeSpan total = playerMain._mediaElement.NaturalDuration.TimeSpan.Subtract(TimeSpan.FromMilliseconds(50));
            TimeSpan tmpPos = TimeSpan.FromSeconds(slider.CurrentItem);
            _drag_out_of_length = false;
            if (tmpPos > total)
            {
                tmpPos = total;
                UpdateClipIndex(tmpPos);
                _drag_out_of_length = true;

                if (playBeforeDragging)
                {
                    Stop(true);
                    this._controllerIF.UpdateSliderPos(tmpPos.TotalSeconds);
                    return;
                }
                else
                {
                    _positionToPlayAtStopState = OneFileOnly ? GetPosForOneFile() : TimeSpan.FromSeconds(0);
                    Common.Log("Reach End");
                    Common.Log("Position to play again when pressing play: " + _positionToPlayAtStopState.ToString());
                }
            }
            else
            {
                UpdateClipIndex(tmpPos);
                this._positionToPlayAtStopState = tmpPos;
                Common.Log("Position to play again when pressing play: " + _positionToPlayAtStopState.ToString());
                _drag_out_of_length = false;
            }
            
            if (!isDragOutOfBound)
            {
               
                this.playerMain._mediaElement.Position = tmpPos;
                this.playerSub._mediaElement.Position = tmpPos;
            }

            if (playBeforeDragging)
            {
                Common.Log("Call play video");
                Play();
            }
            else
            {
                UpdatePlayOneFile();
                _screenState.IsDragging = false;
            }
            if (!isDragOutOfBound)
            {
                this._controllerIF.SliderUserOp();
            }            
        }

        public void Slider_EndThumb(FENLEVELSliderPlayer slider)
        {
            this.playerPopup.Visibility = Visibility.Collapsed;
            this.playerPopup.popup.IsOpen = false;

        }

        /// <summary>
        /// Shows the preview popup for position. With no thumb offset (double.MinValue), the mouse
        /// position over the play bar is used; otherwise the slider's offset within the play bar is
        /// added to thumbX.
        /// </summary>
        public void Slider_RequestThumb(FENLEVELSliderPlayer slider, TimeSpan position, double thumbX)
        {
            double pos = 0;

            // double.MinValue as thumbX means no slider offset was given, so the mouse position over
            // the play bar is used.
            if (thumbX == double.MinValue)
            {
                var pt = Mouse.GetPosition(MainWindow.main.playBar);
                pos = pt.X;
            }
            else
            {
                Point ptTransform = Common.GetLocationOf2(slider, MainWindow.main.playBar);
                pos = thumbX + ptTransform.X;
            }

            // Keeps the preview 300 ms short of the thumbnail stream's end.
            TimeSpan total = playerPopup._mediaElement.NaturalDuration.TimeSpan.Subtract(TimeSpan.FromMilliseconds(300));
            if (position > total)
                position = total;

            double widthThumb = this.playerPopup.ActualWidth;
            // Centres the popup on pos and keeps it inside the play bar. For example, with a 160
            // px popup, pos 50 gives -30, clamped to 0; on an 800 px bar, pos 780 gives 700,
            // clamped to 640.
            double posX = pos - widthThumb / 2;
            if (posX < 0)
            {
                posX = 0;
            }
            else if (posX + widthThumb > MainWindow.main.playBar.ActualWidth)
            {
                posX = MainWindow.main.playBar.ActualWidth - widthThumb;
            }


            if (this.playerPopup.Visibility != Visibility.Visible)
                this.playerPopup.Visibility = Visibility.Visible;
            this.playerPopup.Position = position;
            playerPopup._mediaElement.Position = position;
            this.updateThumbnailTime(position);
            this.translatePop.X = posX;
            this.playerPopup.InvalidateVisual();
            // The offsets below are in play bar coordinates, so the label's popup is placed
            // relative to the play bar.
            this.playerPopup.popup.PlacementTarget = MainWindow.main.playBar;
            this.playerPopup.popup.HorizontalOffset = posX + 26;
            // Places the popup above the bar by its height plus a margin, 7 px lower in
            // full-screen mode.
            this.playerPopup.popup.VerticalOffset = -this.playerPopup.Height - 22 + (this._screenState.Is_Full_Screen_Mode ? 7 : 0);
            this.playerPopup.popup.IsOpen = true;
        }

        /// <summary>
        /// Parses the clip's DisplayText as a time of day and adds the offset within the clip. For
        /// example, 10:15:30 plus 45 s gives 10:16:15. Only hours, minutes and seconds are shown.
        /// Unknown clips or unparsable text leave the label unchanged.
        /// </summary>
        private void updateThumbnailTime(TimeSpan position)
        {
            int clipIndex = playerMain.GetClipIndexFromPosition(position);
            if (clipIndex == -1 || clipIndex >= playerMain.video.ListVideo.Count)
            {
                Common.Log("CANT IDENTIFY VIDEO CLIP FROM position" + position);
                return;
            }
            if (!TimeSpan.TryParse(playerMain.video.ListVideo[clipIndex].DisplayText, out TimeSpan fileTime))
            {
                Common.Log("CANT PARSE FILE NAME TO TIMESPAN");
                return;
            }
            var startOfFile = playerMain.GetStartTimeFromClip(clipIndex);

            var posInsideFile = position - startOfFile;
            TimeSpan posTime = fileTime + posInsideFile;
            playerPopup.textBlock.Text = $"{posTime.Hours:D2}:{posTime.Minutes:D2}:{posTime.Seconds:D2}";
        }

        /// <summary>
        /// A Scale of 1 resets the zoom and the pan offset; any other value zooms to that scale.
        /// </summary>
        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Scale")
            {
                if (this._screenState.Scale == 1)
                {
                    this.zoomDragHelper.zoom(0);
                    this.zoomDragHelper.resetPos();
                }
                else
                {
                    this.zoomDragHelper.zoom(this._screenState.Scale);
                }
            }
        }

        private void _playTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A position past every clip (-1) maps to the last clip; the shared index is written only
        /// when it changes.
        /// </summary>
        public void UpdateClipIndex()
        {
            int index = playerMain.GetClipIndexFromPosition();
            if (index == -1)
            {
                index = playerMain.video.Composite.Clips.Count - 1;
            }
            if (index != this._screenState.CurrenVideoIndex)
            {
                this._screenState.CurrenVideoIndex = index;
            }
        }

        /// <summary>
        /// Same mapping for a given time, but it returns without change when no video or
        /// composition is loaded.
        /// </summary>
        private void UpdateClipIndex(TimeSpan time)
        {
            int index = playerMain.GetClipIndexFromPosition(time);
            if (index == -1)
            {
                if (playerMain.video == null || playerMain.video.Composite == null)
                {
                    return;
                }
                index = playerMain.video.Composite.Clips.Count - 1;
            }
            if (index != this._screenState.CurrenVideoIndex)
            {
                this._screenState.CurrenVideoIndex = index;
            }
        }

        private void ResumeListenPosition()
        {
            Common.Log("ResumeListenPosition");
            this._isTimerRunning = true;
            // A due time of 0 fires the first tick at once, then every 60 ms.
            this._playTimer.Change(TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(60));
        }

        private void PauseListenPosition()
        {
            Common.Log("PauseListenPosition");
            this._isTimerRunning = false;
            // A due time of -1 halts the timer; the period is kept but unused until the next
            // Change.
            this._playTimer.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(60));
        }
        private void DumpVideoInfo()
        {
            Common.Log(string.Format("duration: {0}", this.playerMain._mediaElement.NaturalDuration.TimeSpan));
        }
    }
}
