using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsLayout;

namespace Moto_DR_Player
{
    /// <summary>
    /// The recordings folder, the day and clip lists, and the GPS and G-sensor panels.
    /// </summary>
    public partial class MainWindow : VideoGroup.IVideoGroupIF
    {
        /// <summary>
        /// One reader for the window: its constructor resets the shared GPS_SENSOR_DATA, and the
        /// folder parser reads the movie headers with it.
        /// </summary>
        private GPS_Look_ahead_Class gps = new GPS_Look_ahead_Class();
        private FolderParser parser;
        /// <summary>
        /// The type shown by the radio buttons, and the type and day whose clips are loaded. Each
        /// type's _Filtered list holds the clips of the last day loaded of that type, so typeDay
        /// keeps that day's index per type.
        /// </summary>
        private VideoType listType = VideoType.Always;
        private VideoType playType = VideoType.Always;
        private int[] typeDay = { -1, -1, -1 };
        private bool showingType;
        private VideoGroup loadingGroup;
        private int pendingClip = -1;
        private List<BrokenData> brokenClips = new List<BrokenData>();
        /// <summary>
        /// GPS_SENSOR_DATA slot last shown; -1 after a new day so the next position is drawn.
        /// </summary>
        private int lastSlot = -1;
        private int lastGpsClip = -1;

        private void MnFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LoadFolder(dialog.SelectedPath);
            }
        }

        /// <summary>
        /// Step 1 parses the clips on a worker thread (the progress window can cancel it); step 2
        /// builds the playlists on the UI thread. Broken clips are reported and left out; clips in
        /// the wrong folder are reported and listed by the kind their name gives, at their own path.
        /// </summary>
        public async void LoadFolder(string folder)
        {
            _controller.Stop();
            FolderParser newParser = new FolderParser { baseFolder = folder, cli = gps };
            FileReadProgressWindow progress = new FileReadProgressWindow { Owner = this };
            bool cancel = false;
            progress.OnCancel += delegate { cancel = true; };
            progress.FileRead_ProgressReset();
            progress.Show();
            IsEnabled = false;
            await Task.Run(() => newParser.ParseFolder(progress));
            if (cancel)
            {
                IsEnabled = true;
                return;
            }
            SingletonClass pS = SingletonClass.GetInstance();
            pS.SetDataFolderPath(folder);
            List<FolderParser.FileParseInfo> broken = newParser.getBrokenFiles();
            List<FolderParser.FileParseInfo> wrong = newParser.getWrongFolder();
            foreach (FolderParser.FileParseInfo info in broken)
            {
                newParser.RemoveItem(info);
            }

            progress.SetTitle(2);
            FolderSelectClass select = new FolderSelectClass();
            // The lists of the loaded day are gone, so the GPS reader reads no file until the next day.
            gps.m_PlayLast_Index = -1;
            select.FolderAnalyze_Level1(newParser);
            select.FolderAnalyze_Level_1_2();
            select.FolderAnalyze_Level2();
            select.FolderAnalyze_Level3();
            select.FolderAnalyze_Level4();
            progress.FileRead_ProgressSet(86);
            // Level6 starts a new day entry where the frame width changes.
            foreach (ListData clip in pS.Always_Time_Video_List.Concat(pS.Impact_Time_Video_List).Concat(pS.Manual_Time_Video_List))
            {
                clip.RecordWidth = newParser.getData(clip.FullFilePath).recWidth;
            }
            select.FolderAnalyze_Level6();
            pS.CloneList();
            foreach (ListData clip in AllClips())
            {
                ReadLockState(clip);
                clip.IsLockIconVisible = clip.ReadOnly;
            }
            progress.FileRead_ProgressClose();
            IsEnabled = true;
            if (broken.Count + wrong.Count > 0)
            {
                MessageBox.Show(this, string.Join(Environment.NewLine, broken.Concat(wrong).Select(i => i.file_with_folder)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            parser = newParser;
            typeDay = new int[] { -1, -1, -1 };
            _screenState.TotalDate = pS.Always_Date_VideoFile.Count + pS.Impact_Date_VideoFile.Count + pS.Manual_Date_VideoFile.Count;
            ShowType();
            listDay.SelectedIndex = DateList(listType).Count > 0 ? 0 : -1;
        }

        private ObservableCollection<ListData> DateList(VideoType type)
        {
            SingletonClass pS = SingletonClass.GetInstance();
            return type == VideoType.Always ? pS.Always_Date_VideoFile : type == VideoType.Impact ? pS.Impact_Date_VideoFile : pS.Manual_Date_VideoFile;
        }

        private ObservableCollection<ListData> ClipList(VideoType type, bool all)
        {
            SingletonClass pS = SingletonClass.GetInstance();
            if (type == VideoType.Always) return all ? pS.Always_Time_Video_All : pS.Always_Time_Video_Filtered;
            if (type == VideoType.Impact) return all ? pS.Impact_Time_Video_All : pS.Impact_Time_Video_Filtered;
            return all ? pS.Manual_Time_Video_All : pS.Manual_Time_Video_Filtered;
        }

        /// <summary>
        /// Shows the days of listType and the clips last loaded of that type, without loading.
        /// </summary>
        private void ShowType()
        {
            showingType = true;
            listDay.ItemsSource = DateList(listType);
            listVideo.ItemsSource = ClipList(listType, false);
            listDay.SelectedIndex = typeDay[(int)listType];
            showingType = false;
            _screenState.NumberOfDate = DateList(listType).Count;
            _screenState.CurrenDateIndex = listDay.SelectedIndex;
        }

        private void ListType_Click(object sender, RoutedEventArgs e)
        {
            listType = (VideoType)Enum.Parse(typeof(VideoType), (string)((FrameworkElement)sender).Tag);
            ShowType();
        }

        private void PrevDate_Click(object sender, RoutedEventArgs e)
        {
            listDay.SelectedIndex = _screenState.CurrenDateIndex - 1;
        }

        private void NextDate_Click(object sender, RoutedEventArgs e)
        {
            listDay.SelectedIndex = _screenState.CurrenDateIndex + 1;
        }

        private void listDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!showingType && listDay.SelectedIndex >= 0)
            {
                LoadDay(listDay.SelectedIndex);
            }
        }

        private void listVideo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listVideo.SelectedIndex < 0)
            {
                return;
            }
            if (listType != playType)
            {
                pendingClip = listVideo.SelectedIndex;
                LoadDay(typeDay[(int)listType]);
            }
            else if (loadingGroup != null || _controller.isBusyLoading)
            {
                pendingClip = listVideo.SelectedIndex;
            }
            else
            {
                _controller.DirectFile(listVideo.SelectedIndex);
            }
        }

        /// <summary>
        /// The day's clips are those of _All whose RecIndex (set by FolderAnalyze_Level6) is the
        /// day's RecIndex. Each clip gives a front and a rear entry; a missing camera file becomes a
        /// black entry that borrows the other file's length.
        /// </summary>
        private async void LoadDay(int dayIndex)
        {
            _controller.Stop();
            loadingGroup?.Cancel();
            ListData day = DateList(listType)[dayIndex];
            ObservableCollection<ListData> clips = ClipList(listType, false);
            clips.Clear();
            gps.m_PlayLast_Index = -1;
            foreach (ListData clip in ClipList(listType, true).Where(c => c.RecIndex == day.RecIndex))
            {
                clips.Add(clip);
            }
            playType = listType;
            typeDay[(int)listType] = dayIndex;
            _screenState.CurrenDateIndex = dayIndex;
            brokenClips.Clear();

            VideoGroup group = new VideoGroup { Front = new VideoData { IsFrontVideo = true }, Rear = new VideoData(), VideoListboxInfo = day };
            loadingGroup = group;
            bool hasRear = false;
            foreach (ListData clip in clips.ToList())
            {
                FolderParser.FileParseInfo front = await ClipInfo(clip, true);
                FolderParser.FileParseInfo rear = await ClipInfo(clip, false);
                // A day chosen meanwhile has taken over the lists; this load gives way.
                if (group != loadingGroup)
                {
                    return;
                }
                group.Front.ListVideo.Add(ClipVideo(clip, front ?? rear, front == null));
                group.Rear.ListVideo.Add(ClipVideo(clip, rear ?? front, rear == null));
                hasRear |= rear != null;
            }
            _screenState.IsFrontRearVideo = hasRear;
            group.MergeVideo(this);
        }

        /// <summary>
        /// The clip's front or rear file opened for the composition, or null when it has none.
        /// </summary>
        private async Task<FolderParser.FileParseInfo> ClipInfo(ListData clip, bool ofFront)
        {
            string path = "";
            if (!(ofFront ? clip.GetFrontFilePath(ref path) : clip.GetRearFilePath(ref path)))
            {
                return null;
            }
            await parser.setVideoInfo(clip, path);
            FolderParser.FileParseInfo info = parser.getData(path);
            return info != null && info.storage != null ? info : null;
        }

        private static FENLEVELVideo ClipVideo(ListData clip, FolderParser.FileParseInfo info, bool empty)
        {
            // The slider marks event clips only: normal recordings get no border.
            return new FENLEVELVideo
            {
                Item = clip,
                DisplayText = clip.text,
                VideoType = clip.Select == VideoType.Always ? VideoType.None : clip.Select,
                parseInfo = info,
                IsEmptyVideo = empty
            };
        }

        public void VideoGroup_LoadDone(VideoGroup videoGroup)
        {
            if (videoGroup != loadingGroup)
            {
                return;
            }
            loadingGroup = null;
            _controller.Videos.Clear();
            _controller.Videos.Add(videoGroup);
            _controller.SwitchTo(videoGroup, this);
        }

        public void MergeFileBroken(ListData file, bool isFront)
        {
            brokenClips.Add(new BrokenData(file, isFront));
        }

        /// <summary>
        /// A new day is open: the GPS and G-sensor data of its first files are read and the panels
        /// start over.
        /// </summary>
        partial void OnVideoLoaded()
        {
            if (UILayout.is_first_time_init)
            {
                layout.showSubIfNeed();
                UpdatePanelMenu();
            }
            if (brokenClips.Count > 0)
            {
                MessageBox.Show(this, string.Join(Environment.NewLine, brokenClips), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
                brokenClips.Clear();
            }
            gps.m_PlaySelect = playType;
            gps.m_PlayLast_Index = ClipList(playType, false).Count - 1;
            gps.ExecuteStart(true, 0);
            mapViewer.Reset();
            mapViewer.ClearLine();
            speedViewer.Reset();
            sensorViewer.Reset();
            lastSlot = -1;
            lastGpsClip = -1;
            OnVideoPosition();
            if (pendingClip >= 0)
            {
                _controller.DirectFile(pendingClip);
                pendingClip = -1;
            }
        }

        /// <summary>
        /// File i's seconds start at slot i * 45 + 70 of GPS_SENSOR_DATA. Entering a file reads
        /// ahead the files after it; a new slot moves the panels, and a jump moves the map marker
        /// without joining the line.
        /// </summary>
        partial void OnVideoPosition()
        {
            int clip = _screenState.CurrenVideoIndex;
            double second = _controller.GetCurrentFileSecond();
            if (clip < 0 || second < 0)
            {
                return;
            }
            if (clip != lastGpsClip)
            {
                lastGpsClip = clip;
                gps.Execute(false, 3, clip);
                if (listType == playType)
                {
                    listVideo.SelectedIndex = clip;
                }
            }
            int slot = clip * EDR_Const.GSENSOR_FIXED_COUNT + EDR_Const.SensorOffset + (int)second;
            if (slot == lastSlot)
            {
                return;
            }
            mapViewer.NextNonPoly = slot != lastSlot + 1;
            lastSlot = slot;
            mapViewer.MapUpdate(slot, true);
            speedViewer.SpeedUpdate(slot);
            sensorViewer.Sensor_Graph_Display(ref slot);
        }

        /// <summary>
        /// A reloaded map page starts with an empty line: once it has loaded, the day's track up to
        /// the current slot is drawn again.
        /// </summary>
        private void MapRefeed()
        {
            EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs> done = null;
            done = delegate
            {
                mapViewer.webView.NavigationCompleted -= done;
                mapViewer.NextNonPoly = true;
                for (int i = EDR_Const.SensorOffset; i <= lastSlot; i++)
                {
                    mapViewer.MapUpdate(i, false);
                }
            };
            mapViewer.webView.NavigationCompleted += done;
        }
    }
}
