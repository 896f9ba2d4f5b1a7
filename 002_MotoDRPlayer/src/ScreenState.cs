/*
 * Holds the display state of a video player screen and raises PropertyChanged so that bound
 * controls refresh. Each setter stores its backing field and then notifies its own name, the names
 * of read-only properties computed from that field, or both. Those computed properties (arrow and
 * button enables, icon images, list-view permissions) have no setters and are recomputed on read.
 * AppPlayState drives most of this: a change runs UpdateState, which sets the play, stop and
 * switch enables, resets the video index or drag flag, and re-announces the computed flags.
 * Setting a count re-applies the current index so that the next and previous arrows are
 * recomputed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace Moto_DR_Player
{
    public class ScreenState : INotifyPropertyChanged
    {
        public enum ListViewMode
        {
            Normal,
            DeleteMode,
            FileLockMode
        }
        /// <summary>
        /// The setter raises notices only for the three permissions that read the mode through
        /// isListViewDeleteOrFileLockMode, not for ListMode itself.
        /// </summary>
        public ListViewMode ListMode
        {
            get
            {
                return _listMode;
            }
            set
            {
                _listMode = value;
                notify("CanUseListView");
                notify("CanClearMemory");
                notify("CanOpenInExplorer");
            }
        }

        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
            // Dragging feeds IsNotDragging and both date arrows, so each of these is re-announced
            // along with IsDragging.
            set
            {
                System.Console.WriteLine("notify IsDragging");
                _isDragging = value;
                notify("IsDragging");
                notify("IsNotDragging");
                notify("NextDateEnable");
                notify("PrevDateEnable");
            }
        }
        public bool IsNotDragging
        {
            get
            {
                return !_isDragging;
            }
        }

        public int NumberOfDate
        {
            get
            {
                return _numberOfDate;
            }
            // Changing the count can enable or disable the date arrows without the index changing.
            // The index is parked at -1 and then restored through CurrenDateIndex, which gets past
            // that setter's equality guard so it raises its notices. Example: index 2 with the
            // count going from 3 to 5 re-announces NextDateEnable, which becomes true. If the
            // index was already -1, restoring -1 matches and nothing is raised.
            set
            {
                _numberOfDate = value;
                var cur = _currenDateIndex;
                _currenDateIndex = -1;
                CurrenDateIndex = cur;
            }
        }
        public int CurrenDateIndex
        {
            get
            {
                return _currenDateIndex;
            }
            set
            {
                // Assigning an unchanged index raises nothing, which NumberOfDate relies on
                // working around.
                if (value != _currenDateIndex)
                {
                    _currenDateIndex = value;
                    notify("NextDateEnable");
                    notify("PrevDateEnable");
                    notify("CurrenDateIndex");
                }
            }
        }

        public int NumberOfVideos
        {
            get
            {
                return _numberOfVideos;
            }
            // Reassigning the current index to itself works because the CurrenVideoIndex setter
            // has no equality guard, so it always raises the file-arrow notices for the new count.
            set
            {
                _numberOfVideos = value;
                CurrenVideoIndex = _currenVideoIndex;
            }
        }
        public int CurrenVideoIndex
        {
            get
            {
                return _currenVideoIndex;
            }
            set
            {
                _currenVideoIndex = value;
                notify("NextFileEnable");
                notify("PrevFileEnable");
                notify("CurrenVideoIndex");
            }
        }

        public bool IsFrontRearVideo
        {
            get
            {
                return _isFrontRearVideo;
            }
            set
            {
                _isFrontRearVideo = value;
                notify("IsFrontRearVideo");
            }
        }

        public bool NextFileEnable
        {
            get
            {
                // True outside START_UP when the index is between 0 and count-2. Example: with
                // count 3, index 1 gives true, while index 2 or -1 gives false.
                return this._playState != PlayState.START_UP && CurrenVideoIndex < (NumberOfVideos - 1) && !(CurrenVideoIndex < 0);
            }
        }
        public bool PrevFileEnable
        {
            get
            {
                // An index of -1 or 0 gives false, as does START_UP.
                return this._playState != PlayState.START_UP && CurrenVideoIndex > 0;
            }
        }

        public bool NextDateEnable
        {
            get
            {
                // Same bounds as the file arrows, but also blocked while dragging. There is no
                // lower check, so index -1 with a count of 2 gives true.
                return this._playState != PlayState.START_UP && CurrenDateIndex < (NumberOfDate - 1) && IsNotDragging;
            }
        }
        public bool PrevDateEnable
        {
            get
            {
                return this._playState != PlayState.START_UP && CurrenDateIndex > 0 && IsNotDragging;
            }
        }

        public float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // ZoomImage and IsZoomed depend only on whether the scale is exactly 1, so they
                // are announced only when the old or new value is 1. Example: 1 to 1.5 announces
                // them, but 1.5 to 2 does not, because IsZoomed stays true.
                var cur = _scale;
                this._scale = value;
                notify("Scale");
                if (cur == 1 || value == 1)
                {
                    notify("ZoomImage");
                    notify("IsZoomed");
                }
            }
        }

        public bool Is_Full_Screen_Mode
        {
            get
            {
                return _is_Full_Screen;
            }
            // Only FullImage is announced here; the mode's own name is not raised.
            set
            {
                _is_Full_Screen = value;
                notify("FullImage");
            }
        }
        public int TotalDate
        {
            get
            {
                return _totalDate;
            }
            set
            {
                _totalDate = value;
                notify("TotalDate");
            }
        }
        public PlayState AppPlayState
        {
            get
            {
                return _playState;
            }
            set
            {
                // Setting the same state is ignored, so UpdateState and its notices run only on an
                // actual transition.
                if (_playState != value)
                {
                    this._playState = value;
                    Common.Log("############################# APP STATE CHANGED TO: " + value.ToString());
                    this.notify("AppPlayState");
                    UpdateState();
                }
            }
        }

        public BitmapImage MuteImage
        {
            get
            {
                return !_muted ? this._muteImageOff : this._muteImageOn;
            }
        }
        public BitmapImage PlayImage
        {
            get
            {
                return _playState != PlayState.PLAY ? this._playImage : this._pauseImageOn;
            }
        }
        public BitmapImage ZoomImage
        {
            get
            {
                return !IsZoomed ? this._zoomImagePlus : this._zoomImageMinus;
            }
        }
        public BitmapImage FullImage
        {
            get
            {
                return !Is_Full_Screen_Mode ? this._fullScreenImageFull : this._fullScreenImageNormal;
            }
        }

        /// <summary>
        /// SwitchEnabled is turned on by PLAY and off by STOP and START_UP, and PAUSE leaves it as
        /// is. This is true when paused after PLAY set it, and false if PAUSE was reached without
        /// it.
        /// </summary>
        public bool CanNextPrevFrame
        {
            get
            {
                return IsPause && SwitchEnabled;
            }
        }
        public double Speed
        {
            get
            {
                return this._speed;
            }
            set
            {
                this._speed = value;
                notify("Speed");
            }
        }
        public bool Muted
        {
            get
            {
                return this._muted;
            }
            set
            {
                this._muted = value;
                notify("Muted");
                notify("MuteImage");
            }
        }

        public bool IsZoomed
        {
            get
            {
                return Scale != 1f;
            }
        }

        public bool IsPause
        {
            get
            {
                return this._playState == PlayState.PAUSE;
            }
        }

        /// <summary>
        /// The list stays usable during playback only in delete or file-lock mode.
        /// </summary>
        public bool CanUseListView
        {
            get
            {
                return this._playState == PlayState.STOP || this._playState == PlayState.START_UP || isListViewDeleteOrFileLockMode();
            }
        }
        /// <summary>
        /// Clearing is allowed only when stopped and the list is in Normal mode.
        /// </summary>
        public bool CanClearMemory
        {
            get
            {
                return this._playState == PlayState.STOP && !isListViewDeleteOrFileLockMode();
            }
        }
        public bool CanOpenInExplorer
        {
            get
            {
                return this._playState != PlayState.START_UP && !isListViewDeleteOrFileLockMode();
            }
        }

        public bool isListViewDeleteOrFileLockMode()
        {
            return ListMode == ListViewMode.DeleteMode || ListMode == ListViewMode.FileLockMode;
        }

        /// <summary>
        /// Applies the side effects of the current _playState. AppPlayState calls it after each
        /// change, and it can also be called directly to re-announce everything.
        /// </summary>
        public void UpdateState()
        {
            switch (this._playState)
            {
                case PlayState.START_UP:
                    PlayEnabled = false;
                    StopEnabled = false;
                    SwitchEnabled = false;
                    // -1 marks no video selected, which makes both file arrows false. Going
                    // through the setter also raises their notices.
                    CurrenVideoIndex = -1;
                    // The date arrows read _playState, and no setter raised them on this
                    // transition.
                    notify("NextDateEnable");
                    notify("PrevDateEnable");
                    break;
                case PlayState.STOP:
                    PlayEnabled = true;
                    StopEnabled = false;
                    SwitchEnabled = false;
                    // Ending a drag through the setter re-announces the date arrows, which also
                    // read _playState.
                    IsDragging = false;
                    // The file arrows read _playState, and no setter in this branch raises them.
                    notify("NextFileEnable");
                    notify("PrevFileEnable");
                    break;
                // PlayEnabled is left as it was, so it keeps the value set by STOP or START_UP.
                case PlayState.PLAY:
                    StopEnabled = true;
                    SwitchEnabled = true;
                    IsDragging = false;
                    break;
                // Pausing leaves all enables and indexes unchanged, and only the shared notices
                // below run.
                case PlayState.PAUSE:
                    break;
            }
            // Every remaining computed property that reads _playState is re-announced here,
            // whichever branch ran.
            notify("PlayImage");
            notify("IsPause");
            notify("CanNextPrevFrame");
            notify("CanUseListView");
            notify("CanClearMemory");
            notify("CanOpenInExplorer");
        }

        public bool SwitchEnabled
        {
            get
            {
                return _switchEnabled;
            }
            set
            {
                _switchEnabled = value; notify("SwitchEnabled");
            }
        }
        public bool PlayEnabled
        {
            get
            {
                return _playEnabled;
            }
            set
            {
                _playEnabled = value;
                notify("PlayEnabled");
            }
        }
        public bool StopEnabled
        {
            get
            {
                return _stopEnabled;
            }
            set
            {
                _stopEnabled = value; notify("StopEnabled");
            }
        }

        public bool IsSpeedVisible
        {
            get
            {
                return _IsSpeedVisible;
            }
            set
            {
                _IsSpeedVisible = value; notify("IsSpeedVisible");
            }
        }
        public bool IsSubVisible
        {
            get
            {
                return _IsSubVisible;
            }
            set
            {
                _IsSubVisible = value; notify("IsSubVisible");
            }
        }
        public bool IsGraphVisible
        {
            get
            {
                return _IsGraphVisible;
            }
            set
            {
                _IsGraphVisible = value; notify("IsGraphVisible");
            }
        }
        public bool IsMapVisible
        {
            get
            {
                return _IsMapVisible;
            }
            set
            {
                this._IsMapVisible = value;
                notify("IsMapVisible");
            }
        }


        private int _numberOfVideos;
        private int _numberOfDate;
        /// <summary>
        /// -1 means no video or date is selected. The next/previous arrows test against it.
        /// </summary>
        private int _currenVideoIndex = -1;
        private int _currenDateIndex = -1;
        private int _totalDate;
        private int _videoIndexDrag;
        /// <summary>
        /// A scale of exactly 1f means not zoomed, and IsZoomed compares with it exactly.
        /// </summary>
        private float _scale = 1f;

        private BitmapImage _muteImageOff;
        private BitmapImage _muteImageOn;
        private BitmapImage _zoomImagePlus;
        private BitmapImage _zoomImageMinus;
        private BitmapImage _playImage;
        private BitmapImage _pauseImageOn;
        private BitmapImage _fullScreenImageFull;
        private BitmapImage _fullScreenImageNormal;
        private double _speed;
        private PlayState _actualPlayState;
        private bool _muted;
        private bool _playEnabled = false;
        private bool _stopEnabled = false;
        private bool _switchEnabled = false;

        private bool _IsMapVisible;
        private bool _IsGraphVisible;
        private bool _IsSubVisible;
        private bool _IsSpeedVisible;

        private bool _is_Full_Screen;
        private bool _isFrontRearVideo = false;
        private bool _isDragging = false;
        private ListViewMode _listMode = ListViewMode.Normal;
        private PlayState _playState;

        /// <summary>
        /// Loads each icon once by file name through Common.GetImg, so the image getters only pick
        /// between the stored instances. Setting Speed raises a notice before any handler can be
        /// attached, so the notice has no listeners.
        /// </summary>
        public ScreenState()
        {
            this._muteImageOn = Common.GetImg("28_Mute_Active.png");
            this._muteImageOff = Common.GetImg("26_Mute_Enable.png");
            _zoomImageMinus = Common.GetImg("39_Zoom_Down.png");
            _zoomImagePlus = Common.GetImg("38_Zoom_Up_Enable.png");
            this._playImage = Common.GetImg("14_Play_Enable.png");
            _pauseImageOn = Common.GetImg("15_Pause.png");
            _fullScreenImageFull = Common.GetImg("42_Full_Screen_Enable.png");
            _fullScreenImageNormal = Common.GetImg("43_Full_Screen_Vari.png");

            this.Speed = 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName fills in the calling member's name. The
        /// null-conditional call skips raising the event when there are no subscribers.
        /// </summary>
        public void notify([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
