using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Moto_DR_Player.DraviLor;
using WindowsLayout;

namespace Moto_DR_Player
{
    /// <summary>
    /// The player window. It creates and joins the screen state, the video controller, the cover,
    /// overlay and resize windows and the three layouts. The playlist, the menu windows and the
    /// list tools are in the other MainWindow.*.cs files.
    /// </summary>
    public partial class MainWindow : Window, IMSCVideoControllerIF
    {
        /// <summary>
        /// The one player window; the panels, layouts and helper windows reach it through here.
        /// </summary>
        public static MainWindow main;
        public ScreenState _screenState = new ScreenState();
        public FENLEVELVideoController _controller = new FENLEVELVideoController();
        public WhiteLineCover _cover;
        public FENLEVELOverLay _overLay;
        public FENLEVELResizeWindow _resizeWindow;
        public IntPtr hwnd;
        /// <summary>
        /// Set by the resize window while it moves this window, so the move does not sync the
        /// resize window back.
        /// </summary>
        public bool SuspendSyncOverlay { get; set; }
        /// <summary>
        /// Set when the map page forwarded Return, so that key is not acted on again here.
        /// </summary>
        public bool _didPressEnter;
        /// <summary>
        /// True while mediaMain sits in the main video area and mediaSub in the SUB panel.
        /// </summary>
        public bool IsPlayerMainInMainArea { get; private set; } = true;

        private UILayout[] layouts;
        private UIElement[][] layoutAreas;
        private UILayout layout;
        private int layoutIndex;
        private TranslateTransform zoomTranslate = new TranslateTransform();
        private DispatcherTimer reconnectTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };

        public MainWindow()
        {
            main = this;
            InitializeComponent();
            DataContext = _screenState;
            _screenState.AppPlayState = PlayState.START_UP;
            _screenState.UpdateState();

            _cover = new WhiteLineCover(this);
            // Same resize mode, so that both windows maximise to the same place.
            _cover.ResizeMode = ResizeMode;
            // A layout pass may move the videos without a size change of this window.
            LayoutUpdated += delegate { if (IsLoaded) _cover.Sync(); };
            _overLay = new FENLEVELOverLay(this);
            _resizeWindow = new FENLEVELResizeWindow(this, _overLay);

            _controller.DataContext = _screenState;
            _controller.playerMain = mediaMain;
            _controller.playerSub = mediaSub;
            _controller.playerPopup = _cover.mediaPopup;
            _controller.translatePop = _cover.transPop;
            _controller._controllerIF = this;
            _controller.Load();
            // The cover lies over the videos and takes their mouse input, so dragging a zoomed
            // video is done on its grid.
            _controller.ZoomDragFor(_cover.gridMainPlayer, mediaMain, zoomTranslate);
            slider.sliderIF = _controller;
            // The slider reads the players' video, so it stays off until a day is loaded.
            slider.TemporaryDisable(true);

            mapViewer.EDR_Map_Refresh += MapViewer_EDR_Map_Refresh;
            mapViewer.EDR_Map_Close += delegate { TogglePanel(LayoutManager.ToggleItem.MAP, false); };
            speedViewer.EDR_Speed_Close += delegate { TogglePanel(LayoutManager.ToggleItem.SPEED, false); };
            sensorViewer.EDR_Sensor_Close += delegate { TogglePanel(LayoutManager.ToggleItem.GRAPH, false); };
            reconnectTimer.Tick += delegate { mapViewer.ReconnectCheck(); };

            InitLayouts();
            SwitchLayout(0);
            UpdateSettingMenu();
        }

        /// <summary>
        /// Front and rear clips of one recording share a name but for the F_/R_ prefix and lie in
        /// the same folder.
        /// </summary>
        public static string FixFrontFromRear(string rearPath)
        {
            return Path.Combine(Path.GetDirectoryName(rearPath), "F_" + Path.GetFileName(rearPath).Substring(2));
        }

        public static string FixRearFromFront(string frontPath)
        {
            return Path.Combine(Path.GetDirectoryName(frontPath), "R_" + Path.GetFileName(frontPath).Substring(2));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            hwnd = new WindowInteropHelper(this).Handle;
            _cover.Owner = this;
            _cover.Show();
            _resizeWindow.Owner = this;
            _resizeWindow.Show();
            SyncWindows();
            mapViewer.navigateStart();
            reconnectTimer.Start();
        }

        /// <summary>
        /// The cover and the resize window are owned by this window and close with it; ForceClose
        /// keeps the cover from turning that into another Close of this window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            FullScreen(false);
            layout.save(true);
            Properties.Settings.Default.Save();
            _cover.ForceClose = true;
            _overLay.ForceClose = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            reconnectTimer.Stop();
            _controller.Dispose();
            mapViewer.App_Closed();
            _overLay.Close();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            SyncWindows();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SyncWindows();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                _cover.goNormal();
                _resizeWindow.Visibility = Visibility.Hidden;
                return;
            }
            _cover.Visibility = Visibility.Visible;
            _resizeWindow.Visibility = WindowState == WindowState.Normal ? Visibility.Visible : Visibility.Hidden;
            SyncWindows();
        }

        /// <summary>
        /// Keeps the cover over this window and the resize edges 3 units outside it.
        /// </summary>
        private void SyncWindows()
        {
            if (_cover == null || !IsLoaded)
            {
                return;
            }
            _cover.Sync();
            if (!SuspendSyncOverlay)
            {
                _resizeWindow.Left = Left - 3;
                _resizeWindow.Top = Top - 3;
                _resizeWindow.Width = ActualWidth + 6;
                _resizeWindow.Height = ActualHeight + 6;
            }
        }

        /// <summary>
        /// Converts WPF units to device pixels of the screen this window is on.
        /// </summary>
        public double PosFromDPI(double pos)
        {
            uint dpiX, dpiY;
            System.Windows.Forms.Screen.FromHandle(hwnd).GetDpi(ScreenExtensions.DpiType.Effective, out dpiX, out dpiY);
            return pos * dpiX / 96.0;
        }

        public void ForceFocusMainApp()
        {
            Activate();
            Keyboard.Focus(this);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PreviewKey(e);
        }

        /// <summary>
        /// Keyboard shortcuts of the window, also fed the keys that the map page forwards.
        /// </summary>
        public void PreviewKey(KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Space:
                    if (_screenState.PlayEnabled) Play_Click(null, null);
                    break;
                case Key.M:
                    if (_screenState.SwitchEnabled) _controller.MuteSwitch();
                    break;
                case Key.C:
                    if (_screenState.SwitchEnabled) _controller.Capture();
                    break;
                case Key.X:
                    if (_screenState.IsFrontRearVideo) Exchange_Click(null, null);
                    break;
                case Key.Z:
                    if (_screenState.SwitchEnabled) Loupe_Click(null, null);
                    break;
                case Key.B:
                    if (_screenState.CanNextPrevFrame) _controller.PrevFrame(0);
                    break;
                case Key.N:
                    if (_screenState.CanNextPrevFrame) _controller.NextFrame(0);
                    break;
                case Key.Escape:
                    FullScreen(false);
                    break;
                case Key.Return:
                    if (!_didPressEnter) return;
                    _didPressEnter = false;
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        #region Layouts

        private void InitLayouts()
        {
            layouts = new UILayout[]
            {
                new UILayoutDefault
                {
                    topArea = defaultTop, bottomArea = defaultBottom, splitterMAIN = splitterMAIN_Default,
                    splitterSUB = splitterSUB_Default, splitterLIST = splitterLIST_Default, splitterSPEED = splitterSPEED_Default
                },
                new UILayoutHorizontal
                {
                    topArea = horizontalTop, bottomArea = horizontalBottom, splitterLIST = splitterLIST_Horizontal,
                    splitterMAP = splitterMAP_Horizontal, splitterSPEED = splitterSPEED_Horizontal, splitterMainSub = splitterMainSub_Horizontal
                },
                new UILayoutVertical
                {
                    leftArea = verticalLeft, rightArea = verticalRight, listArea = verticalList, splitterMAIN = splitterMAIN_Vertical,
                    splitterMAP = splitterMAP_Vertical, splitterLIST = splitterLIST_Vertical, splitterGRAPH = splitterGRAPH_Vertical
                },
            };
            // Each layout's areas and the splitter between them, all children of AppArea.
            layoutAreas = new UIElement[][]
            {
                new UIElement[] { defaultTop, splitterRows_Default, defaultBottom },
                new UIElement[] { horizontalTop, splitterRows_Horizontal, horizontalBottom },
                new UIElement[] { verticalLeft, splitterColumns_Vertical, verticalRight },
            };
            foreach (UILayout l in layouts)
            {
                l.main = this;
                l.AppArea = AppArea;
                l.btnMAIN = btnMAIN;
                l.btnMAP = btnMAP;
                l.btnSUB = btnSUB;
                l.btnLIST = btnLIST;
                l.btnSPEED = btnSPEED;
                l.btnGRAPH = btnGRAPH;
            }
        }

        /// <summary>
        /// The old layout saves its sizes and gives up the panels; the new one loads its saved
        /// sizes and takes them. At start-up the areas report their sizes when first shown.
        /// </summary>
        private void SwitchLayout(int index)
        {
            bool started = layout != null;
            if (started)
            {
                FullScreen(false);
                layout.save(true);
                layout.remove_child();
                foreach (UIElement area in layoutAreas[layoutIndex])
                {
                    area.Visibility = Visibility.Collapsed;
                }
            }
            AppArea.RowDefinitions.Clear();
            AppArea.ColumnDefinitions.Clear();
            layoutIndex = index;
            layout = layouts[index];
            foreach (UIElement area in layoutAreas[index])
            {
                area.Visibility = Visibility.Visible;
            }
            layout.load();
            layout.initUI();
            if (started)
            {
                // An area that keeps its size raises no SizeChanged, so the sizes are reported here.
                AppArea.UpdateLayout();
                layout.top_sized();
                layout.bot_sized();
                (layout as UILayoutVertical)?.list_sized();
            }
        }

        /// <summary>
        /// SizeChanged of every layout's first and last area; only the current layout's areas
        /// report to it, the first as top_sized and the last as bot_sized.
        /// </summary>
        private void Area_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (layout == null)
            {
                return;
            }
            UIElement[] areas = layoutAreas[layoutIndex];
            if (sender == areas[0])
            {
                layout.top_sized();
            }
            else if (sender == areas[2])
            {
                layout.bot_sized();
            }
        }

        private void verticalList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (layoutIndex == 2) (layout as UILayoutVertical)?.list_sized();
        }

        private void Layout_Click(object sender, RoutedEventArgs e)
        {
            int index = int.Parse((string)((FrameworkElement)sender).Tag);
            if (index != layoutIndex)
            {
                SwitchLayout(index);
            }
        }

        private void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            FullScreen(false);
            layout.reset();
        }

        /// <summary>
        /// Ticks the panel menu and sets the screen state's flags from what the layout shows.
        /// </summary>
        public void UpdatePanelMenu()
        {
            _screenState.IsMapVisible = menuMap.IsChecked = btnMAP.Visibility == Visibility.Visible;
            _screenState.IsSubVisible = menuSub.IsChecked = btnSUB.Visibility == Visibility.Visible;
            _screenState.IsSpeedVisible = menuSpeed.IsChecked = btnSPEED.Visibility == Visibility.Visible;
            _screenState.IsGraphVisible = menuGraph.IsChecked = btnGRAPH.Visibility == Visibility.Visible;
        }

        private void TogglePanel(LayoutManager.ToggleItem item, bool visible)
        {
            layout.toggle(item, visible);
            UpdatePanelMenu();
        }

        private void TogglePanel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            TogglePanel((LayoutManager.ToggleItem)Enum.Parse(typeof(LayoutManager.ToggleItem), (string)menu.Tag), menu.IsChecked);
        }

        private void CloseSub_Click(object sender, RoutedEventArgs e)
        {
            TogglePanel(LayoutManager.ToggleItem.SUB, false);
        }

        private void FullScreen(bool full)
        {
            if (full == _screenState.Is_Full_Screen_Mode)
            {
                return;
            }
            if (full)
            {
                layout.full_screen();
                mainMenu.Visibility = Visibility.Collapsed;
                WindowState = WindowState.Maximized;
            }
            else
            {
                layout.unfull_screen();
                mainMenu.Visibility = Visibility.Visible;
                WindowState = WindowState.Normal;
            }
            slider.FullScreen(full);
            // The layout pass gives the sizes the window now shows, for the layout's save; going
            // full, the cover syncs to them on LayoutUpdated before it stops following.
            UpdateLayout();
            _screenState.Is_Full_Screen_Mode = full;
            _cover.Sync();
        }

        private void Screen_Click(object sender, RoutedEventArgs e)
        {
            FullScreen(!_screenState.Is_Full_Screen_Mode);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The window has no title bar: the empty part of the menu bar moves it.
        /// </summary>
        private void mainMenu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source == mainMenu)
            {
                DragMove();
            }
        }

        #endregion

        #region Play controls

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            if (_screenState.AppPlayState == PlayState.PLAY)
            {
                _controller.Pause();
            }
            else
            {
                _controller.Play();
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            _controller.Stop();
        }

        private void PrevFile_Click(object sender, RoutedEventArgs e)
        {
            _controller.PrevFile();
        }

        private void NextFile_Click(object sender, RoutedEventArgs e)
        {
            _controller.NextFile();
        }

        private void PrevFrame_Click(object sender, RoutedEventArgs e)
        {
            _controller.PrevFrame(0);
        }

        private void NextFrame_Click(object sender, RoutedEventArgs e)
        {
            _controller.NextFrame(0);
        }

        private void Speed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Setting Minimum inside InitializeComponent raises this before the players are joined.
            if (_controller.playerMain == null || e.NewValue == _screenState.Speed)
            {
                return;
            }
            _controller.ChangeSpeedAt = DateTime.Now;
            _controller.Speed(e.NewValue);
        }

        private void Mute_Click(object sender, RoutedEventArgs e)
        {
            _controller.MuteSwitch();
        }

        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            _controller.Capture();
        }

        /// <summary>
        /// Swaps the front and rear players between the main area and the SUB panel; the player
        /// now in the main area drives the play state.
        /// </summary>
        private void Exchange_Click(object sender, RoutedEventArgs e)
        {
            _screenState.Scale = 1;
            IsPlayerMainInMainArea = !IsPlayerMainInMainArea;
            MSCUWPMediaElement inMain = GetMainMedia();
            MSCUWPMediaElement inSub = inMain == mediaMain ? mediaSub : mediaMain;
            gridMainVideo.Children.Clear();
            gridSubVideo.Children.Clear();
            gridMainVideo.Children.Add(inMain);
            gridSubVideo.Children.Add(inSub);
            _controller.Swap();
            _controller.SetMainPlayerTo(inMain);
            _controller.ZoomDragFor(_cover.gridMainPlayer, inMain, zoomTranslate);
        }

        private void Loupe_Click(object sender, RoutedEventArgs e)
        {
            _screenState.Scale = _screenState.IsZoomed ? 1f : 2f;
        }

        private void OneFile_Click(object sender, RoutedEventArgs e)
        {
            _controller.OneFileOnly = chkOneFile.IsChecked == true;
            _controller.UpdatePlayOneFile();
            _controller.UpdatePos1File();
        }

        #endregion

        #region IMSCVideoControllerIF

        /// <summary>
        /// Both players have opened the day's composition: the slider gets its length and the
        /// clip colours, and the day is ready to play from the start.
        /// </summary>
        public void LoadVideoFinish()
        {
            _screenState.AppPlayState = PlayState.STOP;
            slider.TotalItem = _controller.GetTotalSecond();
            slider.ShowColor(_controller.playerMain.video.ListVideo);
            slider.TemporaryDisable(false);
            OnVideoLoaded();
            UpdateSliderPos(0);
        }

        public void UpdateSliderPos()
        {
            UpdateSliderPos(_controller.GetCurrentSecond());
        }

        public void UpdateSliderPos(double second)
        {
            slider.UpdateItem(second);
            TimeSpan now = TimeSpan.FromSeconds(second);
            TimeSpan total = TimeSpan.FromSeconds(_controller.GetTotalSecond());
            txtTime.Text = $"{(int)now.TotalHours:D2}:{now.Minutes:D2}:{now.Seconds:D2} / {(int)total.TotalHours:D2}:{total.Minutes:D2}:{total.Seconds:D2}";
            OnVideoPosition();
        }

        public void VideoError(string message)
        {
            MessageBox.Show(this, message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void SliderUserOp()
        {
            UpdateSliderPos();
        }

        public MSCUWPMediaElement GetMainMedia()
        {
            return IsPlayerMainInMainArea ? mediaMain : mediaSub;
        }

        public void VideoStopped()
        {
            UpdateSliderPos();
        }

        /// <summary>
        /// Filled in by the playlist: the GPS and G-sensor panels follow a new day and a new
        /// position.
        /// </summary>
        partial void OnVideoLoaded();
        partial void OnVideoPosition();

        /// <summary>
        /// Filled in by the menu: ticks the map language setting.
        /// </summary>
        partial void UpdateSettingMenu();

        #endregion

        private void MapViewer_EDR_Map_Refresh(object sender, EventArgs e)
        {
            mapViewer.WebBrowserRefresh();
            MapRefeed();
        }
    }
}
