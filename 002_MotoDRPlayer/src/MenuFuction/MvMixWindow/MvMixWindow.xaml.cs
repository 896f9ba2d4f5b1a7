/*
 * Lets the user pick a recording day and a start and end recording, then joins the chosen
 * recordings into MP4 files with Windows.Media.Editing.MediaComposition, as front camera only,
 * rear camera only, or front and rear as separate outputs. MvMix_Reset fills the day combo from
 * SingletonClass date data. Dayly_Combo_SelectionChanged builds StartEndList, StartList and
 * EndList from time data, giving each entry a No equal to its index in StartEndList. The start and
 * end selection handlers load thumbnails through _task_thumb and keep the two lists from
 * overlapping. ButtonExecute_Click counts the files, asks for output names and starts
 * RecordedFileConsolidatedExecution, which renders clips while MvMixProgressWindow is shown
 * modally.
 */
using Moto_DR_Player.Properties;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.Storage.Search;
using Windows.Media.Playback;

namespace Moto_DR_Player.MenuFuction.MvMixWindow
{
    /// <summary>
    /// MvMixWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MvMixWindow : Window
    {
        /// <summary>
        /// Backing store for FolderPath, with a default of "". Its change callback,
        /// OnFolderPathChanged, has an empty body, so setting the value only stores it.
        /// </summary>
        public static readonly DependencyProperty FolderPathProperty =
            DependencyProperty.Register("FolderPath", typeof(string), typeof(MvMixWindow),
                new PropertyMetadata("", new PropertyChangedCallback(OnFolderPathChanged)));

        /// <summary>
        /// Result of one GetThumbnail call. It carries the Image control the bitmap belongs to, so
        /// DisplayThumbnail can place it without knowing which slot was asked for. FrameWidth and
        /// FrameHeight are filled from the decoded thumbnail bitmap, not from the source video.
        /// </summary>
        public class MovieInfo
        {
            public string Path { get; }
            public System.Windows.Controls.Image ImgControl { get; set; }
            public double SecCount { get; set; }
            public int FrameCount { get; set; }
            public int FrameHeight { get; set; }
            public int FrameWidth { get; set; }
            public BitmapImage? Thumbnail { get; set; }
            public MovieInfo(string path) { Path = path; }
        }

        /// <summary>
        /// One entry of Dayly_Combo. ToString returns DisplayString, so the combo shows that text;
        /// a null display string shows as "".
        /// </summary>
        public class DaylyData
        {
            private string? _Display, _FileName;
            private FileState _FState;
            public string? DisplayString
            {
                get { return _Display; }
                set { _Display = value; }
            }
            public override string? ToString()
            {
                return _Display ?? "";
            }
            public string? FileNameString
            {
                get { return _FileName; }
                set { _FileName = value; }
            }
            public FileState State
            {
                get { return _FState; }
                set { _FState = value; }
            }
        }

        /// <summary>
        /// One recording of the selected day. State says which cameras have files, Select picks the
        /// file name suffix, and FullFilePath supplies the folder that built paths are joined to.
        /// No is the entry's index in StartEndList, and the merge loop and the list syncing code
        /// use it to index StartEndList directly.
        /// </summary>
        public class StartEnd
        {
            private string? _Display, _FileName;
            private VideoType _Select;
            private FileState _FState;
            private int _No;
            public string? DisplayString
            {
                get { return _Display; }
                set { _Display = value; }
            }
            public override string? ToString()
            {
                return _Display ?? "";
            }
            public string? FileNameString
            {
                get { return _FileName; }
                set { _FileName = value; }
            }
            public string? FullFilePath { get; set; }
            public VideoType Select
            {
                get { return _Select; }
                set { _Select = value; }
            }
            public FileState State
            {
                get { return _FState; }
                set { _FState = value; }
            }
            public int No
            {
                get { return _No; }
                set { _No = value; }
            }
            /// <summary>
            /// True only for Booth and FrontOnly. Every other state leaves result at its starting
            /// false.
            /// </summary>
            public bool FrontCameraExistCheck()
            {
                bool result = false;
                switch (State)
                {
                    case Moto_DR_Player.FileState.Booth:
                    case Moto_DR_Player.FileState.FrontOnly:
                        result = true;
                        break;
                    case Moto_DR_Player.FileState.RearOnly:
                    case Moto_DR_Player.FileState.IndFrontRear:
                    case Moto_DR_Player.FileState.Rec:
                        break;
                }
                return result;
            }
            /// <summary>
            /// True only for Booth and RearOnly. Every other state leaves result at its starting
            /// false.
            /// </summary>
            public bool RearCameraExistCheck()
            {
                bool result = false;
                switch (State)
                {
                    case Moto_DR_Player.FileState.Booth:
                    case Moto_DR_Player.FileState.RearOnly:
                        result = true;
                        break;
                    case Moto_DR_Player.FileState.IndFrontRear:
                    case Moto_DR_Player.FileState.FrontOnly:
                    case Moto_DR_Player.FileState.Rec:
                        break;
                }
                return result;
            }

            /// <summary>
            /// フロントカメラの録画ファイルのパスを取得
            /// リアカメラのみの録画ファイルしかなかったらそこからフロントカメラのファイルパスを作る
            /// </summary>
            public bool GetFrontFilePath(ref string FileName)
            {
                // The result reflects only whether a front name could be built. The fallback needs
                // GetRearFileAccessName to succeed as well, and only Booth passes both calls. So
                // only a Booth recording whose F_ file is missing gets its path rebuilt from the
                // rear name through MainWindow.FixFrontFromRear. In every case the returned value
                // is the result of this first call.
                bool result = GetFrontFileAccessName(ref FileName, Select, State);
                if (result && !File.Exists(FileName))
                {
                    string rearFileName = "";
                    if (GetRearFileAccessName(ref rearFileName, Select, State))
                    {
                        FileName = MainWindow.FixFrontFromRear(rearFileName);
                    }
                }
                return result;
            }
            /// <summary>
            /// リアカメラの録画ファイルのパスを取得
            /// フロントカメラのみの録画ファイルしかなかったらそこからリアカメラのファイルパスを作る
            /// </summary>
            public bool GetRearFilePath(ref string FileName)
            {
                // Mirror of GetFrontFilePath. The fallback through MainWindow.FixRearFromFront can
                // only run for Booth, the one state for which both name builders succeed. The
                // returned value stays the result of this first call even when the fallback path
                // is not checked on disk.
                bool result = GetRearFileAccessName(ref FileName, Select, State);
                if (result && !File.Exists(FileName))
                {
                    string frontFileName = "";
                    if (GetFrontFileAccessName(ref frontFileName, Select, State))
                    {
                        FileName = MainWindow.FixRearFromFront(frontFileName);
                    }
                }
                return result;
            }
            /// <summary>
            /// Builds "F_" + FileNameString + a suffix taken from the instance's Select property
            /// (_N for Always, _E for Impact, _M for Manual), then joins it to the folder of
            /// FullFilePath. Example: FileNameString "abc", Select Impact, State Booth gives
            /// "&lt;folder&gt;\F_abc_E.mp4". Returns false and leaves FileName unchanged for any
            /// state other than Booth or FrontOnly, and for any other Select value.
            /// </summary>
            public bool GetFrontFileAccessName(ref string FileName, VideoType select, FileState State)
            {
                bool exists = false;
                string name = "";
                switch (State)
                {
                    case Moto_DR_Player.FileState.Booth:
                    case Moto_DR_Player.FileState.FrontOnly:
                        name = "F_";
                        exists = true;
                        break;
                    case Moto_DR_Player.FileState.RearOnly:
                        name = "R_";
                        exists = false;
                        break;
                    default:
                        exists = false;
                        break;
                }
                if (exists)
                {
                    switch (Select)
                    {
                        case VideoType.Always:
                            FileName = name + this.FileNameString + "_N.mp4";
                            break;
                        case VideoType.Impact:
                            FileName = name + this.FileNameString + "_E.mp4";
                            break;
                        case VideoType.Manual:
                            FileName = name + this.FileNameString + "_M.mp4";
                            break;
                        default:
                            exists = false;
                            break;
                    }
                    if (exists)
                    {
                        // FullFilePath must be set here. Path.GetDirectoryName returns null for a
                        // null path, and Path.Combine throws on a null argument.
                        FileName = Path.Combine(Path.GetDirectoryName(FullFilePath), FileName);
                    }
                }
                return exists;
            }
            /// <summary>
            /// Same scheme as the front builder with the "R_" prefix. It succeeds only for Booth
            /// and RearOnly, and FrontOnly returns false without touching FileName.
            /// </summary>
            public bool GetRearFileAccessName(ref string FileName, VideoType select, FileState State)
            {
                bool exists = false;
                string name = "";
                switch (State)
                {
                    case Moto_DR_Player.FileState.FrontOnly:
                        name = "F_";
                        exists = false;
                        break;
                    case Moto_DR_Player.FileState.Booth:
                    case Moto_DR_Player.FileState.RearOnly:
                        name = "R_";
                        exists = true;
                        break;
                    default:
                        exists = false;
                        break;
                }
                if (exists)
                {
                    switch (Select)
                    {
                        case VideoType.Always:
                            FileName = name + this.FileNameString + "_N.mp4";
                            break;
                        case VideoType.Impact:
                            FileName = name + this.FileNameString + "_E.mp4";
                            break;
                        case VideoType.Manual:
                            FileName = name + this.FileNameString + "_M.mp4";
                            break;
                        default:
                            exists = false;
                            break;
                    }
                    if (exists)
                    {
                        FileName = Path.Combine(Path.GetDirectoryName(FullFilePath), FileName);
                    }
                }
                return exists;
            }
            /// <summary>
            /// Copies the 14 characters that start at index 15 of FileNameString. The length check
            /// of 29 is exactly 15 + 14, the minimum Substring needs. A shorter name leaves
            /// FileName untouched and returns false, and a null FileNameString throws.
            /// SaveFileMP4Dialog uses these strings for the default output name.
            /// </summary>
            public bool GetRecTimeString(ref string FileName)
            {
                bool result = false;
                if (this.FileNameString.Length >= 29)
                {
                    FileName = this.FileNameString.Substring(15, 14);
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Outcome of one pass of the merge loop. ErrorNone lets the loop continue. UserCancel
        /// stops it silently. Every other value stops it and shows the "unable to merge" message.
        /// </summary>
        private enum CompositionError
        {
            ErrorNone,
            Unknown,
            InvalidProfile,
            CodecNotFound,
            ExceptionError,
            NoneFile,
            UserCancel,
            ErrorNum,
        }

        /// <summary>
        /// Values are compared by order: the merge loop runs while the state is below
        /// CompositionEnd, so the front pass must stay before the rear pass.
        /// </summary>
        private enum CompositionState
        {
            CompositionFrontCamera,
            CompositionRearCamera,
            CompositionEnd,
        }

        /// <summary>
        /// StartEndList holds every recording of the chosen day in order. StartList and EndList
        /// start as the same sequence and are then trimmed or extended by the selection handlers,
        /// so they always show only valid starts and ends. Each list's entries keep their
        /// StartEndList index in No.
        /// </summary>
        public ObservableCollection<DaylyData> FileList = new ObservableCollection<DaylyData>();
        public ObservableCollection<StartEnd> StartEndList = new ObservableCollection<StartEnd>();
        public ObservableCollection<StartEnd> StartList = new ObservableCollection<StartEnd>();
        public ObservableCollection<StartEnd> EndList = new ObservableCollection<StartEnd>();
        DaylyData item;
        StartEnd itemS, itemE;
        /// <summary>
        /// Folder passed to the last MvMix_Reset call; Raido_Checked reuses it when it reloads the
        /// window.
        /// </summary>
        string SelectFolder;

        /// <summary>
        /// Created once in MetroWindow_Loaded and shown modally for each merge run, then closed
        /// through MvMix_ProgressClose.
        /// </summary>
        MvMixProgressWindow MixProgressWindow;
        /// <summary>
        /// Latest render percentage written by the progress handler in SaveVideo and read by the
        /// wait loop in RecordedFileConsolidatedExecution.
        /// </summary>
        double FileSaveProgress;
        Windows.Media.Transcoding.TranscodeFailureReason FileSaveTranscodeFailureResults;
        Windows.Foundation.AsyncStatus FileSaveAsyncStatus;

        /// <summary>
        /// Only one render runs at a time. SaveVideo creates both this token source and
        /// compositionResult, and either SaveVideo or the catch in the merge loop disposes them and
        /// clears the references.
        /// </summary>
        System.Threading.CancellationTokenSource cancelTokenSource;
        Task<Windows.Media.Transcoding.TranscodeFailureReason> compositionResult;
        /// <summary>
        /// Thumbnail tasks gathered by the start and end selection handlers. They are awaited
        /// together and then passed to DisplayThumbnail.
        /// </summary>
        private List<Task<MovieInfo>> _task_thumb = new List<Task<MovieInfo>>();

        public MvMixWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While true, the selection handlers only queue thumbnail tasks and return.
        /// Dayly_Combo_SelectionChanged then awaits and shows all of them at once instead of each
        /// handler doing so.
        /// </summary>
        private bool _is_manual_call_changed = false;

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The progress window is owned by this window, so it stays above it and its modal loop
            // blocks input here.
            MixProgressWindow = new MvMixProgressWindow();
            MixProgressWindow.Owner = Window.GetWindow(this);
            // The thumbnail borders have an ActualWidth only after layout, so sizing is attempted
            // here as well as in MvMix_Reset.
            initThumbSize();
        }

        /// <summary>
        /// Returns the window to the no-day-selected state and reloads the day list for the radio
        /// group that is currently checked. The radio buttons and the execute button stay disabled
        /// until a day is chosen. With isInitFirstTime false, the All_Select checkbox keeps its
        /// current value.
        /// </summary>
        public void MvMix_Reset(string folderpath, bool isInitFirstTime = true)
        {
            StartEndList.Clear();
            StartList.Clear();
            EndList.Clear();
            FileList.Clear();
            item = null;
            itemS = null;
            itemE = null;
            IsCancel = false;
            Front_Start.Source = null;
            Front_End.Source = null;
            Rear_Start.Source = null;
            Rear_End.Source = null;
            SelectFolder = folderpath;

            // DoEvents runs for each entry so the window keeps repainting while a long date list
            // is copied.
            foreach (ListData s in getDataSourceForDate())
            {
                DoEvents();

                item = new DaylyData();
                item.DisplayString = s.text;
                item.FileNameString = s.FileName;
                item.State = s.State;
                FileList.Add(item);
            }
            Dayly_Combo.ItemsSource = FileList;
            Dayly_Combo.SelectedIndex = -1;

            if (isInitFirstTime)
            {
                All_Select.IsChecked = true;
            }
            Start_File.ItemsSource = null;
            Start_File.SelectedIndex = -1;
            End_File.ItemsSource = null;
            End_File.SelectedIndex = -1;
            ButtonExecute.IsEnabled = false;
            RadioGroup.IsEnabled = false;
            Front_Only.IsEnabled = false;
            Rear_Only.IsEnabled = false;
            Front_Rear.IsEnabled = false;
            Front_Only.Foreground = Brushes.DarkGray;
            Rear_Only.Foreground = Brushes.DarkGray;
            Front_Rear.Foreground = Brushes.DarkGray;
            Front_Only.IsChecked = true;

            // Applies the All_Select rule to the freshly emptied start and end combos.
            handleCheckboxMergeAllStateChanged();
            initThumbSize();
        }

        /// <summary>
        /// A zero width means layout has not run yet, so nothing is sized. The 320/180 rate (about
        /// 1.778) sets each thumbnail height to its border width divided by 1.778; for example, a
        /// 320 wide border becomes 180 high.
        /// </summary>
        private void initThumbSize()
        {
            if (borderFS.ActualWidth == 0)
            {
                return;
            }

            var rate = 320f / 180f;

            change_thumbnail_size_aspected(Front_Start, rate);
            change_thumbnail_size_aspected(Rear_Start, rate);
            change_thumbnail_size_aspected(Front_End, rate);
            change_thumbnail_size_aspected(Rear_End, rate);
        }

        /// <summary>
        /// Minimizing this window also minimizes its owner, so the owner is not left on screen
        /// alone.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                if (Owner != null)
                {
                    Owner.WindowState = WindowState.Minimized;
                }
            }
        }

        /// <summary>
        /// Closing is cancelled and the window is only collapsed, so the same instance can be shown
        /// again. IsCancel is raised on the way out.
        /// </summary>
        protected virtual void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsCancel = true;
            Visibility = Visibility.Collapsed;
            e.Cancel = true;
        }

        /// <summary>
        /// Raised when the window is closed or cancelled and cleared by MvMix_Reset. Its change
        /// callback is empty.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.Register("IsCancel", typeof(bool), typeof(MvMixWindow),
                new PropertyMetadata(false, new PropertyChangedCallback(OnIsCancelChanged)));

        public bool IsCancel
        {
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true to tell the caller to stop. The default name is preFix + start time string
        /// + "_" + end time string + ".MP4" when both combos have a selection and both recordings
        /// yield a time string; otherwise it is just ".MP4". The title is chosen by whether preFix
        /// starts with "F_". filename receives the dialog's name even when the result is true.
        /// </summary>
        private bool SaveFileMP4Dialog(ref string filename, string preFix)
        {
            bool result = false;
            string Extension = ".MP4";
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = preFix.StartsWith("F_") ? Moto_DR_Player.Properties.Resources.Mix_SaveDialog_Title : Moto_DR_Player.Properties.Resources.Mix_SaveDialog_Rear_Title;
            dlg.InitialDirectory = "";
            string DefaultFilename = "";
            string StartRecTimeStr = "";
            string EndRecTimeStr = "";
            if ((-1 != this.Start_File.SelectedIndex) &&
                (-1 != this.End_File.SelectedIndex) &&
                (this.StartList.ElementAt(this.Start_File.SelectedIndex).GetRecTimeString(ref StartRecTimeStr)) &&
               (this.EndList.ElementAt(this.End_File.SelectedIndex).GetRecTimeString(ref EndRecTimeStr)))
            {
                DefaultFilename = preFix + StartRecTimeStr + "_" + EndRecTimeStr;
            }
            dlg.FileName = DefaultFilename + Extension;// Default file name
            dlg.Filter = Moto_DR_Player.Properties.Resources.Mix_MP4SaveDialog_Filter;
            if (dlg.ShowDialog() != true)
            {
                result = true;
            }
            if (!Path.GetExtension(dlg.FileName).Equals(Extension, StringComparison.OrdinalIgnoreCase))
            {
                result = true;
            }
            filename = dlg.FileName;
            return result;
        }

        /// <summary>
        /// Counts how many camera files fall in the selected range, asks for one or two output
        /// names, sets which camera passes to run, then starts the merge and shows the progress
        /// window. Front only runs the front pass and then ends. Rear only starts at the rear pass.
        /// Front and rear runs the front pass with the rear pass queued next.
        /// </summary>
        private void ButtonExecute_Click(object sender, RoutedEventArgs e)
        {
            CompositionState startState = CompositionState.CompositionFrontCamera;
            CompositionState endState = CompositionState.CompositionEnd;
            string Startfilename = "";
            string Savefilename = "";
            string Rearfilename = "";
            string Saveposition = "";
            int TotalFileNum = 0;
            if ((true == Front_Only.IsChecked) || (true == Rear_Only.IsChecked))
            {
                // Walks No values from the end recording down to the start recording. Example:
                // start No 1, end No 3, all Booth, with Front_Rear checked: 3 recordings times 2
                // cameras gives TotalFileNum 6.
                for (int i = this.EndList.ElementAt(this.End_File.SelectedIndex).No; i >= this.StartList.ElementAt(this.Start_File.SelectedIndex).No; i--)
                {
                    if (true == Front_Only.IsChecked)
                    {
                        if (this.StartEndList.ElementAt(i).FrontCameraExistCheck())
                        {
                            TotalFileNum++;
                        }
                    }
                    if (true == Rear_Only.IsChecked)
                    {
                        if (this.StartEndList.ElementAt(i).RearCameraExistCheck())
                        {
                            TotalFileNum += 1;
                        }
                    }
                }
                if (true == Front_Only.IsChecked)
                {
                    startState = CompositionState.CompositionFrontCamera;
                }
                else if (true == Rear_Only.IsChecked)
                {
                    startState = CompositionState.CompositionRearCamera;
                }
                endState = CompositionState.CompositionEnd;
            }
            else if (true == Front_Rear.IsChecked)
            {
                for (int i = this.EndList.ElementAt(this.End_File.SelectedIndex).No; i >= this.StartList.ElementAt(this.Start_File.SelectedIndex).No; i--)
                {
                    if (this.StartEndList.ElementAt(i).FrontCameraExistCheck())
                    {
                        TotalFileNum += 1;
                    }
                    if (this.StartEndList.ElementAt(i).RearCameraExistCheck())
                    {
                        TotalFileNum += 1;
                    }
                }
                startState = CompositionState.CompositionFrontCamera;
                endState = CompositionState.CompositionRearCamera;
            }
            else
            {
                return;
            }

            int CompletedFilenum = 0;
            double SaveProgress = 0;
            // Front and rear asks twice. The front name becomes Savefilename for the first pass,
            // and Rearfilename is handed on for the merge loop to switch to when the rear pass
            // begins.
            if ((true == Front_Only.IsChecked) || (true == Front_Rear.IsChecked) || (true == Rear_Only.IsChecked))
            {
                if ((true == Front_Only.IsChecked) || (true == Front_Rear.IsChecked))
                {
                    Saveposition = "F_";
                    // SaveFileMP4Dialog returns true to mean abort, either when the dialog is
                    // cancelled or when the chosen name does not end in ".MP4" in any letter case.
                    if (SaveFileMP4Dialog(ref Startfilename, Saveposition))
                    {
                        return;
                    }
                    Savefilename = Startfilename;
                }
                if ((true == Rear_Only.IsChecked) || (true == Front_Rear.IsChecked))
                {
                    Saveposition = "R_";
                    if (SaveFileMP4Dialog(ref Rearfilename, Saveposition))
                    {
                        return;
                    }
                    if (true == Rear_Only.IsChecked)
                    {
                        Savefilename = Rearfilename;
                    }
                }
            }
            else
            {
                return;
            }
            MixProgressWindow.MvMix_ProgressReset();
            MixProgressWindow.MvMix_ProgressSet(SaveProgress);
            string ProgressMsg ="" ;
            ProgressMsgMake(ref ProgressMsg, SaveProgress, CompletedFilenum, TotalFileNum);
            MixProgressWindow.MvMix_ProgressMsgSet(ProgressMsg);
            // This async void call returns here at its first pending await. ShowDialog then blocks
            // this handler while the merge continues on the UI thread inside the dialog's message
            // loop, and MvMix_ProgressClose ends the dialog when the loop finishes.
            RecordedFileConsolidatedExecution(startState, endState, TotalFileNum, Savefilename, Rearfilename);
            MixProgressWindow.ShowDialog();
        }
        /// <summary>
        /// Each loop turn handles the recording at CurrentReadNo for the current camera pass. It
        /// adds that clip to the composition, and once the range end is reached or the summed size
        /// passes 2^32 bytes it renders the composition to a file. Oversized sets are split into
        /// numbered parts. After the front pass, the loop resets to the start recording for the
        /// rear pass if one is queued. Any error deletes the current output and stops both passes.
        /// </summary>
        private async void RecordedFileConsolidatedExecution(CompositionState NowState, CompositionState NextState, int TotalFileNum, string Savefilename, string Rearfilename)
        {
            int CompletedFilenum = 0;
            Windows.Media.Editing.MediaComposition composition = new MediaComposition();
            // CurrentReadNo is used directly as an index into StartEndList, which works because
            // each entry's No equals its position there.
            int CurrentReadNo = this.StartList.ElementAt(this.Start_File.SelectedIndex).No;
            int NowClipNum = 0;
            string fn = "";
            string OutPutFilePath = "";
            ulong FileDataSize = 0;
            int saveFileCount = 0;
            CompositionError ErrorNo = CompositionError.ErrorNone;
            string ScanFileName = "";
            while (CompositionState.CompositionEnd > NowState)
            {
                // The progress window's cancel flag is checked once per recording. A render
                // already running is cancelled through the token inside SaveVideo instead.
                if (true == MixProgressWindow.IsCancel)
                {
                    break;
                }
                bool CameraExist;
                if (CompositionState.CompositionFrontCamera == NowState)
                {
                    CameraExist = this.StartEndList.ElementAt(CurrentReadNo).FrontCameraExistCheck();
                }
                else if (CompositionState.CompositionRearCamera == NowState)
                {
                    CameraExist = this.StartEndList.ElementAt(CurrentReadNo).RearCameraExistCheck();
                }
                else
                {
                    break;
                }
                bool isSave = false;
                if (CameraExist)
                {
                    ScanFileName = this.StartEndList.ElementAt(CurrentReadNo).FileNameString;
                    bool PathExist;
                    if (CompositionState.CompositionFrontCamera == NowState)
                    {
                        PathExist = this.StartEndList.ElementAt(CurrentReadNo).GetFrontFilePath(ref ScanFileName);
                    }
                    else
                    {
                        PathExist = this.StartEndList.ElementAt(CurrentReadNo).GetRearFilePath(ref ScanFileName);
                    }
                    if (PathExist)
                    {
                        fn = ScanFileName;
                        try
                        {
                            StorageFile sampleFile = await StorageFile.GetFileFromPathAsync(fn);
                            MediaClip clip = await MediaClip.CreateFromFileAsync(sampleFile);
                            var basicProperties = await sampleFile.GetBasicPropertiesAsync();
                            FileDataSize += basicProperties.Size;
                            // When adding this file would push the total above 2^32 bytes, the
                            // clip is not added and CurrentReadNo is not advanced. The parts
                            // gathered so far are saved, and after the reset at the end of the
                            // save block the same recording is read again as the first clip of the
                            // next part.
                            if (4294967296 < FileDataSize)
                            {
                                isSave = true;
                            }
                            else
                            {
                                // Only the final recording of the range is added untrimmed and
                                // triggers a save. Every earlier clip has the milliseconds
                                // component of its duration trimmed from its end; that component
                                // is 0 to 999 ms, so for example a 60.250 s clip loses 250 ms and
                                // plays 60.000 s.
                                if (this.EndList.ElementAt(this.End_File.SelectedIndex).No <= CurrentReadNo)
                                {
                                    isSave = true;
                                }
                                else
                                {
                                    clip.TrimTimeFromEnd = TimeSpan.FromMilliseconds(clip.TrimmedDuration.Milliseconds);
                                }
                                composition.Clips.Add(clip);
                                NowClipNum += 1;
                                CurrentReadNo += 1;
                            }
                            sampleFile = null;
                            clip = null;
                        }
                        catch (Exception)
                        {
                            ErrorNo = CompositionError.ExceptionError;
                        }
                    }
                    else
                    {
                        ErrorNo = CompositionError.NoneFile;
                    }
                }
                else
                {
                    // A recording without this camera is skipped. Passing the end No also forces a
                    // save, and the extra increment leaves CurrentReadNo two past the end. For
                    // example, with end No 5 and No 5 missing, CurrentReadNo goes to 6 and then 7,
                    // so the range-done check below also fires.
                    CurrentReadNo += 1;
                    if (this.EndList.ElementAt(this.End_File.SelectedIndex).No < CurrentReadNo)
                    {
                        isSave = true;
                        CurrentReadNo += 1;
                    }
                }

                if (isSave)
                {
                    try
                    {
                        // The first output of a pass keeps the chosen name; GetSaveVideoPath
                        // appends "-2", "-3" and so on from the second onward.
                        saveFileCount++;
                        FileSaveTranscodeFailureResults = TranscodeFailureReason.None;
                        FileSaveAsyncStatus = AsyncStatus.Started;
                        FileSaveProgress = 0;
                        bool rendering = true;
                        // The output path comes from Savefilename. ScanFileName, the last scanned
                        // source, is used only to look up the frame size of the source video.
                        OutPutFilePath = await GetSaveVideoPath(ScanFileName, saveFileCount, Savefilename, composition);
                        await SaveVideo(OutPutFilePath, composition, TotalFileNum, CompletedFilenum, NowClipNum);
                        // Pumps the dispatcher while reading the render task's state.
                        // compositionResult.Result blocks until the task ends and throws when it
                        // was cancelled or faulted; that exception is handled by the catch below,
                        // which marks a cancel as UserCancel and any other throw as an error.
                        while (rendering)
                        {
                            this.DoEvents();
                            ProgressMsgUpdate(FileSaveProgress, NowClipNum, CompletedFilenum, TotalFileNum);
                            FileSaveTranscodeFailureResults = compositionResult.Result;
                            if (compositionResult.IsCompleted)
                            {
                                FileSaveAsyncStatus = AsyncStatus.Completed;
                                CompletedFilenum += NowClipNum;
                            }
                            else if (compositionResult.IsCanceled)
                            {
                                FileSaveAsyncStatus = AsyncStatus.Canceled;
                            }
                            else if (compositionResult.IsFaulted)
                            {
                                FileSaveAsyncStatus = AsyncStatus.Error;
                            }
                            if (FileSaveAsyncStatus != AsyncStatus.Started)
                            {
                                ErrorNo = TranscodeFailureReasonToCompositionError(FileSaveTranscodeFailureResults);
                                rendering = false;
                            }
                        }
                        // Only a save caused by the size limit clears the composition here so the
                        // next part starts empty. A save at the end of the range is reset by the
                        // pass-switch block below instead.
                        if ((ErrorNo == CompositionError.ErrorNone) && (4294967296 < FileDataSize))
                        {
                            composition.Clips.Clear();
                            FileDataSize = 0;
                            NowClipNum = 0;
                            OutPutFilePath = "";
                        }
                    }
                    catch (Exception)
                    {
                        ErrorNo = CompositionError.ExceptionError;
                        if (compositionResult != null)
                        {
                            if (compositionResult.IsCanceled)
                            {
                                FileSaveAsyncStatus = AsyncStatus.Canceled;
                                ErrorNo = CompositionError.UserCancel;
                            }
                            else if (compositionResult.IsFaulted)
                            {
                                FileSaveAsyncStatus = AsyncStatus.Error;
                            }
                            compositionResult.Dispose();
                            compositionResult = null;
                        }
                        if (cancelTokenSource != null)
                        {
                            cancelTokenSource.Dispose();
                            cancelTokenSource = null;
                        }
                    }
                }

                // On any error the partly written output is deleted, and a failure there, such as
                // an empty path, is ignored. Both states are then set to CompositionEnd so the
                // loop exits, and the message is skipped for a user cancel.
                if (ErrorNo != CompositionError.ErrorNone)
                {
                    try
                    {
                        StorageFile outputFile = await StorageFile.GetFileFromPathAsync(OutPutFilePath);
                        await outputFile.DeleteAsync();
                    }
                    catch (Exception)
                    {
                    }

                    NowState = CompositionState.CompositionEnd;
                    NextState = CompositionState.CompositionEnd;
                    this.DoEvents();
                    if (CompositionError.UserCancel != ErrorNo)
                    {
                        MessageBox.Show(MixProgressWindow, Moto_DR_Player.Properties.Resources.UnableToMergeInMP4, Moto_DR_Player.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else if (this.EndList.ElementAt(this.End_File.SelectedIndex).No < CurrentReadNo)
                {
                    NowState = NextState;
                    NextState = CompositionState.CompositionEnd;
                    composition.Clips.Clear();
                    CurrentReadNo = this.StartList.ElementAt(this.Start_File.SelectedIndex).No;
                    fn = "";
                    OutPutFilePath = "";
                    FileDataSize = 0;
                    NowClipNum = 0;
                    saveFileCount = 0;
                    if (CompositionState.CompositionRearCamera == NowState)
                    {
                        Savefilename = Rearfilename;
                    }
                    if (CompositionState.CompositionEnd == NowState)
                    {
                        MessageBox.Show(MixProgressWindow, Moto_DR_Player.Properties.Resources.File_CombiningCompleted, Moto_DR_Player.Properties.Resources.Mix_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            OutPutFilePath = null;
            ScanFileName = null;
            // Closing the progress window ends the ShowDialog call in ButtonExecute_Click.
            MixProgressWindow.MvMix_ProgressClose();
        }

        /// <summary>
        /// "{0:0}" rounds the percentage to a whole number; for example, 42.6 with 3 of 10 files
        /// gives "43%, 3 / 10".
        /// </summary>
        private void ProgressMsgMake(ref string ProgressMsg, double ProgressPercent, int ProgressFileNum, int TotalFileNum)
        {
            string strProgressPercent = string.Format("{0:0}", ProgressPercent);
            ProgressMsg = strProgressPercent + "%, " + ProgressFileNum.ToString() + " / " + TotalFileNum.ToString();
        }
        /// <summary>
        /// The file number shown is 1 + completed files + the share of the current clips already
        /// rendered, capped at the total. Example: CompletedFilenum 4, NowClipNum 6, FileProgress
        /// 50 gives 1 + 4 + 3 = 8, shown as "8 / TotalFileNum".
        /// </summary>
        private void ProgressMsgUpdate(double FileProgress, int NowClipNum, int CompletedFilenum, int TotalFileNum)
        {
            int NowProcNum = CompletedFilenum + NowClipNum;
            int ProgressFileNum = 1 + CompletedFilenum + (int)(NowClipNum * (FileProgress / 100));
            if (ProgressFileNum > TotalFileNum)
            {
                ProgressFileNum = TotalFileNum;
            }
            double ProgressPercent = GetMvMix_Progress(FileProgress, NowClipNum, NowProcNum, TotalFileNum);
            MixProgressWindow.MvMix_ProgressSet(ProgressPercent);
            string ProgressMsg = "";
            ProgressMsgMake(ref ProgressMsg, ProgressPercent, ProgressFileNum, TotalFileNum);
            MixProgressWindow.MvMix_ProgressMsgSet(ProgressMsg);
        }
        /// <summary>
        /// Maps a render failure reason to the loop's error codes. None means success, and any
        /// reason not listed becomes Unknown.
        /// </summary>
        private CompositionError TranscodeFailureReasonToCompositionError(Windows.Media.Transcoding.TranscodeFailureReason err)
        {
            CompositionError error = CompositionError.Unknown;
            if (err == Windows.Media.Transcoding.TranscodeFailureReason.None)
            {
                error = CompositionError.ErrorNone;
            }
            else if (err == Windows.Media.Transcoding.TranscodeFailureReason.Unknown)
            {
                error = CompositionError.Unknown;
            }
            else if (err == Windows.Media.Transcoding.TranscodeFailureReason.InvalidProfile)
            {
                error = CompositionError.InvalidProfile;
            }
            else if (err == Windows.Media.Transcoding.TranscodeFailureReason.CodecNotFound)
            {
                error = CompositionError.CodecNotFound;
            }
            else
            {
                error = CompositionError.Unknown;
            }
            return error;
        }
        /// <summary>
        /// Looks the source up first among the controller's front videos and then its rear videos.
        /// If it is in neither, it records an error and returns an empty path. For the second and
        /// later parts, "-N" is inserted before the last four characters; for example,
        /// "D:\out\F_x.MP4" with saveFileCount 2 becomes "D:\out\F_x-2.MP4".
        /// </summary>
        private async Task<string> GetSaveVideoPath(string SourcePath, int saveFileCount, string OutPut, Windows.Media.Editing.MediaComposition composition)
        {
            string OutPutFilePath = OutPut;
            var entry = GetVideoFile(SourcePath, true);

            if (entry == null)
            {
                entry = GetVideoFile(SourcePath, false);
            }
            if (entry == null)
            {
                FileSaveTranscodeFailureResults = TranscodeFailureReason.Unknown;
                FileSaveAsyncStatus = AsyncStatus.Error;
                return String.Empty;
            }
            var frameSize = await GetVideoFrameSize(entry);
            if (1 < saveFileCount)
            {
                OutPutFilePath = OutPutFilePath.Insert(OutPutFilePath.Length - 4, "-" + saveFileCount.ToString());
            }
            composition.GeneratePreviewMediaStreamSource(frameSize.Width, frameSize.Height);

            return OutPutFilePath;
        }
        /// <summary>
        /// Creates or replaces the output file, then renders the composition into it with precise
        /// trimming. Awaiting the render lets a cancellation or fault throw to the caller, whose
        /// catch records it. The task and token source are disposed only after the render completes
        /// normally.
        /// </summary>
        private async Task SaveVideo(string SaveFileFullPath, Windows.Media.Editing.MediaComposition composition, int TotalFileNum, int CompletedFilenum, int NowClipNum)
        {
            //既に同名のファイルがあったら削除
            var folderPath = System.IO.Path.GetDirectoryName(SaveFileFullPath);
            var folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
            var file = await folder.CreateFileAsync(
                System.IO.Path.GetFileName(SaveFileFullPath),
                CreationCollisionOption.ReplaceExisting);
            if (file != null)
            {

                // System.Progress posts its callback to the synchronization context it was created
                // on, so these UI updates run on the window's thread. Setting the progress
                // window's cancel flag cancels the running render at the next progress report.
                System.Progress<double> progressHandler = new System.Progress<double>(
                    (progress) =>
                    {
                        FileSaveProgress = progress;
                        Console.WriteLine("ProgressFunc:AsyncOperationProgressHandler progress:" + progress.ToString());

                        ProgressMsgUpdate(FileSaveProgress, NowClipNum, CompletedFilenum, TotalFileNum);
                        if (MixProgressWindow.IsCancel) { cancelTokenSource.Cancel(); }
                    });

                cancelTokenSource = new System.Threading.CancellationTokenSource();
                compositionResult = composition.
                           RenderToFileAsync(file, MediaTrimmingPreference.Precise).AsTask(cancelTokenSource.Token, progressHandler);

                await compositionResult.AsAsyncAction();

                compositionResult.Dispose();
                cancelTokenSource.Dispose();
            }
            else
            {
                System.Console.WriteLine("cancelled the file selection");
            }
        }

        /// <summary>
        /// Share of files already finished plus the rendered fraction of the current clips, as a
        /// percentage. Example: NowProcNum 10, NowClipNum 6, TotalNum 20, SaveProgress 50 gives
        /// (4/20 + 6/20 × 0.5) × 100 = 35. Any count of zero or less returns 0, which also keeps
        /// the division from running with a zero total.
        /// </summary>
        private double GetMvMix_Progress(double SaveProgress, int NowClipNum, int NowProcNum, int TotalNum)
        {
            double ProgressPercent = 0;
            if ((0 >= NowProcNum) || (0 >= NowClipNum) || (0 >= TotalNum))
            {
                ProgressPercent = 0;
            }
            else
            {
                ProgressPercent = (double)(NowProcNum - NowClipNum) / TotalNum;
                ProgressPercent += (double)NowClipNum / TotalNum * (SaveProgress / 100);
                ProgressPercent *= 100;
            }
            return ProgressPercent;
        }
        /// <summary>
        /// Pushes a nested dispatcher frame and queues a Background-priority callback that ends it.
        /// Pending work of higher priority, such as input and rendering, therefore runs before this
        /// returns.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperationCallback doEventsCallback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, doEventsCallback, frame);
            Dispatcher.PushFrame(frame);
        }
        private Object ExitFrames(Object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }

        public string FolderPath
        {
            get
            {
                return (string)GetValue(FolderPathProperty);
            }
            set
            {
                SetValue(FolderPathProperty, value);
            }
        }
        private static void OnFolderPathChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        private void RemoveStartEndEvent()
        {
            Start_File.SelectionChanged -= Start_File_SelectionChanged;
            End_File.SelectionChanged -= End_File_SelectionChanged;
        }

        /// <summary>
        /// Detaching first keeps the handlers from being attached twice when this runs more than
        /// once.
        /// </summary>
        private void RegisterStartEndEvent()
        {
            RemoveStartEndEvent();

            Start_File.SelectionChanged += Start_File_SelectionChanged;
            End_File.SelectionChanged += End_File_SelectionChanged;
        }

        /// <summary>
        /// Rebuilds the three recording lists for the chosen day from the time data whose RecIndex
        /// matches the selected index, numbering them 0, 1, 2 and so on in source order. The camera
        /// counts decide which merge modes are offered, and the start and end combos are preset to
        /// the full range. The selection handlers are detached while this runs so index changes do
        /// not fire them. They are then called by hand to gather thumbnails, and all thumbnails are
        /// awaited and shown together.
        /// </summary>
        private async void Dayly_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (-1 != Dayly_Combo.SelectedIndex)
            {
                SingletonClass singletonClass = SingletonClass.GetInstance();
                StartList.Clear();
                EndList.Clear();
                StartEndList.Clear();

                RemoveStartEndEvent();

                int FrontFileNum = 0;
                int RearFileNum = 0;
                int CurrentCount = 0;
                foreach (ListData s in getDataSourceForTime())
                {
                    if (s.RecIndex == Dayly_Combo.SelectedIndex)
                    {
                        itemS = new StartEnd();
                        itemS.FullFilePath = s.FullFilePath;
                        itemS.DisplayString = s.text;
                        itemS.Select = s.Select;
                        itemS.State = s.State;
                        itemS.FileNameString = s.FileName;
                        itemS.No = CurrentCount;
                        StartList.Add(itemS);

                        itemE = new StartEnd();
                        itemE.FullFilePath = s.FullFilePath;
                        itemE.DisplayString = s.text;
                        itemE.Select = s.Select;
                        itemE.State = s.State;
                        itemE.FileNameString = s.FileName;
                        itemE.No = CurrentCount;
                        EndList.Add(itemS);

                        StartEnd itemT = new StartEnd();
                        itemT.FullFilePath = s.FullFilePath;
                        itemT.DisplayString = s.text;
                        itemT.Select = s.Select;
                        itemT.State = s.State;
                        itemT.FileNameString = s.FileName;
                        itemT.No = CurrentCount;
                        StartEndList.Add(itemT);
                        CurrentCount++;
                        if (s.State == Moto_DR_Player.FileState.Booth)
                        {
                            FrontFileNum++;
                            RearFileNum++;
                        }
                        else if (Moto_DR_Player.FileState.FrontOnly == s.State)
                        {
                            FrontFileNum++;
                        }
                        else if (Moto_DR_Player.FileState.RearOnly == s.State)
                        {
                            RearFileNum++;
                        }
                    }
                }

                // The camera choice is offered only with more than one front file and more than
                // one rear file; for example, two Booth recordings give 2 and 2. With one Booth
                // and one FrontOnly recording the counts are 2 and 1, so the group is disabled and
                // Front_Only is checked.
                if ((FrontFileNum > 1) && (RearFileNum > 1))
                {
                    RadioGroup.IsEnabled = true;
                    Front_Only.IsEnabled = true;
                    Rear_Only.IsEnabled = true;
                    Front_Rear.IsEnabled = true;
                    Front_Only.Foreground = Brushes.Gainsboro;
                    Rear_Only.Foreground = Brushes.Gainsboro;
                    Front_Rear.Foreground = Brushes.Gainsboro;
                    Front_Only.IsChecked = true;
                }
                else
                {
                    //片カメラのみ
                    if (RearFileNum <= 1)
                    {
                        RadioGroup.IsEnabled = false;
                        Front_Only.IsEnabled = false;
                        Rear_Only.IsEnabled = false;
                        Front_Rear.IsEnabled = false;
                        Front_Only.Foreground = Brushes.DarkGray;
                        Rear_Only.Foreground = Brushes.DarkGray;
                        Front_Rear.Foreground = Brushes.DarkGray;
                        if (FrontFileNum > 1)
                        {
                            Front_Only.IsChecked = true;
                        }
                    }
                    if (FrontFileNum <= 1)
                    {
                        RadioGroup.IsEnabled = false;
                        Front_Only.IsEnabled = false;
                        Rear_Only.IsEnabled = false;
                        Front_Rear.IsEnabled = false;
                        Front_Only.Foreground = Brushes.DarkGray;
                        Rear_Only.Foreground = Brushes.DarkGray;
                        Front_Rear.Foreground = Brushes.DarkGray;
                        if (RearFileNum > 1)
                        {
                            Rear_Only.IsChecked = true;
                        }
                    }
                }

                Start_File.ItemsSource = StartList;
                End_File.ItemsSource = EndList;
                // With four recordings numbered 0 to 3, the trimming below leaves StartList as 0
                // to 2 and EndList as 1 to 3, so a start is never the last recording and an end
                // never the first. With exactly one recording, both combos point at it and merging
                // stays disabled.
                if (1 < StartEndList.Count)
                {
                    Start_File.SelectedIndex = 0;
                    End_File.SelectedIndex = EndList.Count - 1;
                    //なぜか開始と終了が要素が被ることあるから１つ被ったら被ってないほうを消す
                    if (StartList.Last().No == EndList.Last().No)
                    {
                        StartList.RemoveAt(StartList.Count - 1);
                    }
                    if (StartList.First().No == EndList.First().No)
                    {
                        EndList.RemoveAt(0);
                    }
                    ButtonExecute.IsEnabled = true;
                }
                else if (1 == StartEndList.Count)
                {
                    Start_File.SelectedIndex = 0;
                    End_File.SelectedIndex = 0;
                    Start_File.IsEnabled = false;
                    End_File.IsEnabled = false;
                    Front_Only.Foreground = Brushes.DarkGray;
                    Rear_Only.Foreground = Brushes.DarkGray;
                    Front_Rear.Foreground = Brushes.DarkGray;
                    ButtonExecute.IsEnabled = false;
                }
                else
                {
                    Start_File.SelectedIndex = -1;
                    End_File.SelectedIndex = -1;
                    Start_File.IsEnabled = false;
                    End_File.IsEnabled = false;
                    Front_Only.Foreground = Brushes.DarkGray;
                    Rear_Only.Foreground = Brushes.DarkGray;
                    Front_Rear.Foreground = Brushes.DarkGray;
                    ButtonExecute.IsEnabled = false;
                }

                if (true == All_Select.IsChecked)
                {
                    Start_File.IsEnabled = false;
                    End_File.IsEnabled = false;
                }
                else
                {
                    Start_File.IsEnabled = true;
                    End_File.IsEnabled = true;
                }
            }

            // Handlers called in manual mode only add their tasks to _task_thumb, so this method
            // awaits them and shows them in one batch.
            _is_manual_call_changed = true;
            _task_thumb.Clear();
            Start_File_SelectionChanged(sender, e);
            End_File_SelectionChanged(sender, e);
            handleCheckboxMergeAllStateChanged();
            List<Task<MovieInfo>> task_thumb = new List<Task<MovieInfo>>(_task_thumb);
            // Awaits a copy, so a handler that clears or adds to _task_thumb during the await does
            // not change the set being awaited and displayed.
            await Task.WhenAll(task_thumb);
            DisplayThumbnail(task_thumb);
            _is_manual_call_changed = false;

            RegisterStartEndEvent();
        }

        /// <summary>
        /// Queues thumbnails for the selected start recording and keeps EndList beginning at the
        /// recording right after the start. This adjustment sits inside the front-camera branch, so
        /// it runs only when the selected start has a front path. Exceptions are swallowed, so a
        /// failure simply leaves the thumbnails unchanged.
        /// </summary>
        private async void Start_File_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!_is_manual_call_changed)
                {
                    _task_thumb.Clear();
                }
                if ((1 < StartEndList.Count) && (-1 != Start_File.SelectedIndex) && (0 < StartList.Count))
                {
                    if (StartList.ElementAt(Start_File.SelectedIndex).FrontCameraExistCheck())
                    {
                        string ImgFileName = StartList.ElementAt(Start_File.SelectedIndex).FileNameString;
                        if (StartList.ElementAt(Start_File.SelectedIndex).GetFrontFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, true, Front_Start));
                            //フロントとリアがどっちになっていてもスタートとエンドの番号に間違いがないか確認
                            if ((End_File.SelectedIndex != -1) && (Start_File.SelectedIndex != -1) &&
                                (StartList.ElementAt(Start_File.SelectedIndex).No + 1 != EndList.First().No))
                            {
                                int startNumber = StartList.ElementAt(Start_File.SelectedIndex).No;
                                // Drops leading EndList entries up to and including the start.
                                // Example: start No 2 with EndList beginning at 1 gives difference
                                // 1; the loop removes No 1 and then No 2, leaving the list to
                                // begin at 3.
                                if(startNumber >= EndList.First().No)
                                {
                                    int difference = startNumber - EndList.First().No;
                                    for (int i = difference; i >= 0; i--)
                                    {
                                        if (startNumber < EndList.First().No)
                                        {
                                            break;
                                        }
                                        EndList.RemoveAt(0);
                                    }
                                }

                                if (EndList.Count > 0)
                                {
                                    // Fills a gap by inserting earlier recordings from
                                    // StartEndList. Example: start No 0 with EndList beginning at
                                    // 3 inserts No 2 and then No 1, and stops once the first entry
                                    // is start + 1.
                                    if (startNumber + 1 < EndList.First().No)
                                    {
                                        int difference = (EndList.First().No - startNumber);
                                        for (int i = difference; i > 1; i--)
                                        {
                                            if (StartEndList.ElementAt(EndList.First().No - 1).No <= StartList.ElementAt(Start_File.SelectedIndex).No)
                                            {
                                                break;
                                            }
                                            EndList.Insert(0, StartEndList.ElementAt(EndList.First().No - 1));

                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Front_Start.Source = null;
                    }
                    if (StartList.ElementAt(Start_File.SelectedIndex).RearCameraExistCheck())
                    {
                        string ImgFileName = StartList.ElementAt(Start_File.SelectedIndex).FileNameString;
                        if (StartList.ElementAt(Start_File.SelectedIndex).GetRearFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, false, Rear_Start));
                        }
                    }
                    else
                    {
                        Rear_Start.Source = null;
                    }
                }
                else if ((1 == StartEndList.Count) && (0 < StartList.Count))
                {
                    if (StartList.ElementAt(Start_File.SelectedIndex).FrontCameraExistCheck())
                    {
                        string ImgFileName = StartList.ElementAt(Start_File.SelectedIndex).FileNameString;
                        if (StartList.ElementAt(Start_File.SelectedIndex).GetFrontFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, true, Front_Start));
                        }
                    }
                    else
                    {
                        Front_Start.Source = null;
                    }
                    if (StartList.ElementAt(Start_File.SelectedIndex).RearCameraExistCheck())
                    {
                        string ImgFileName = StartList.ElementAt(Start_File.SelectedIndex).FileNameString;
                        if (StartList.ElementAt(Start_File.SelectedIndex).GetRearFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, false, Rear_Start));
                        }
                        else
                        {
                            Rear_Start.Source = null;
                        }
                    }
                }

                // Manual calls return here and let Dayly_Combo_SelectionChanged await all tasks. A
                // user-driven change awaits only its own tasks, after clearing the list at the
                // top.
                if (_is_manual_call_changed)
                {
                    return;
                }
                if (_task_thumb.Count == 0)
                {
                    return;
                }
                List<Task<MovieInfo>> task_thumb = new List<Task<MovieInfo>>(_task_thumb);
                await Task.WhenAll(task_thumb);
                DisplayThumbnail(task_thumb);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Mirror of the start handler. It queues thumbnails for the selected end and keeps
        /// StartList ending at the recording right before the end, again only inside the
        /// front-camera branch.
        /// </summary>
        private async void End_File_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!_is_manual_call_changed)
                {
                    _task_thumb.Clear();
                }

                if ((1 < StartEndList.Count) && (-1 != End_File.SelectedIndex) && (0 < EndList.Count))
                {
                    if (EndList.ElementAt(End_File.SelectedIndex).FrontCameraExistCheck())
                    {
                        string ImgFileName = EndList.ElementAt(End_File.SelectedIndex).FileNameString;
                        if (EndList.ElementAt(End_File.SelectedIndex).GetFrontFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, true, Front_End));
                            //フロントとリアがどっちになっていてもスタートとエンドの番号に間違いがないか確認
                            if ((End_File.SelectedIndex != -1) && (Start_File.SelectedIndex != -1) &&
                                (EndList.ElementAt(End_File.SelectedIndex).No - 1 != StartList.Last().No))
                            {
                                int endNumber = EndList.ElementAt(End_File.SelectedIndex).No;
                                // Drops trailing StartList entries down to and including the end.
                                // Example: end No 3 with StartList ending at 3 gives difference 0,
                                // and one removal leaves it ending at 2.
                                if(endNumber <= StartList.Last().No)
                                {
                                    int difference = StartList.Last().No - endNumber;
                                    for (int i = difference; i >= 0; i--)
                                    {
                                        if (endNumber > StartList.Last().No)
                                        {
                                            break;
                                        }
                                        StartList.RemoveAt(StartList.Count-1);
                                    }
                                }

                                if (StartList.Count > 0)
                                {
                                    // Appends the missing recordings from StartEndList. Example:
                                    // end No 5 with StartList ending at 2 gives difference 2,
                                    // which appends No 3 and No 4.
                                    if (endNumber > StartList.Last().No + 1)
                                    {
                                        int difference =  (endNumber - StartList.Last().No - 1);
                                        for (int i = difference; i > 0; i--)
                                        {
                                            if (endNumber <= StartEndList.ElementAt(StartList.Last().No + 1).No)
                                            {
                                                break;
                                            }
                                            StartList.Add(StartEndList.ElementAt(StartList.Last().No + 1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Front_End.Source = null;
                    }
                    if (EndList.ElementAt(End_File.SelectedIndex).RearCameraExistCheck())
                    {
                        string ImgFileName = EndList.ElementAt(End_File.SelectedIndex).FileNameString;
                        if (EndList.ElementAt(End_File.SelectedIndex).GetRearFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, false, Rear_End));
                        }
                    }
                    else
                    {
                        Rear_End.Source = null;
                    }
                }
                else if ((1 == StartEndList.Count) && (0 < EndList.Count))
                {
                    if (EndList.ElementAt(End_File.SelectedIndex).FrontCameraExistCheck())
                    {
                        string ImgFileName = EndList.ElementAt(End_File.SelectedIndex).FileNameString;
                        if (EndList.ElementAt(End_File.SelectedIndex).GetFrontFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, true, Front_End));
                        }
                    }
                    else
                    {
                        Front_End.Source = null;
                    }
                    if (EndList.ElementAt(End_File.SelectedIndex).RearCameraExistCheck())
                    {
                        string ImgFileName = EndList.ElementAt(End_File.SelectedIndex).FileNameString;
                        if (EndList.ElementAt(End_File.SelectedIndex).GetRearFilePath(ref ImgFileName))
                        {
                            _task_thumb.Add(GetThumbnail(ImgFileName, false, Rear_End));
                        }
                    }
                    else
                    {
                        Rear_End.Source = null;
                    }
                }

                if (_is_manual_call_changed)
                {
                    return;
                }
                if (_task_thumb.Count == 0)
                {
                    return;
                }
                List<Task<MovieInfo>> task_thumb = new List<Task<MovieInfo>>(_task_thumb);
                await Task.WhenAll(task_thumb);
                DisplayThumbnail(task_thumb);
            }
            catch (Exception)
            {

            }
        }
        private void All_Select_Checked(object sender, RoutedEventArgs e)
        {
            handleCheckboxMergeAllStateChanged();
        }

        private void All_Select_Unchecked(object sender, RoutedEventArgs e)
        {
            handleCheckboxMergeAllStateChanged();
        }

        /// <summary>
        /// The control can be null when a check event fires before the named element is assigned,
        /// so that call is skipped. When checked, the full range is selected and both combos are
        /// locked. When unchecked, each combo is enabled only if it has more than one choice.
        /// </summary>
        private void handleCheckboxMergeAllStateChanged()
        {
            if (All_Select == null)
            {
                return;
            }
            if (true == All_Select.IsChecked)
            {
                if (1 < StartEndList.Count)
                {
                    if (0 < StartList.Count)
                    {
                        Start_File.SelectedIndex = 0;
                    }
                    if (0 < EndList.Count)
                    {
                        End_File.SelectedIndex = EndList.Count - 1;
                    }
                }
                else if (1 == StartEndList.Count)
                {
                }
                else
                {
                    Start_File.SelectedIndex = -1;
                    End_File.SelectedIndex = -1;
                }
                Start_File.IsEnabled = false;
                End_File.IsEnabled = false;
            }
            else
            {
                if (1 < StartList.Count)
                {
                    Start_File.IsEnabled = true;
                }
                else
                {
                    Start_File.IsEnabled = false;
                }
                if (1 < EndList.Count)
                {
                    End_File.IsEnabled = true;
                }
                else
                {
                    End_File.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Reloads the day list for the newly checked group through MvMix_Reset with the stored
        /// folder, keeping the All_Select state. A null Front_Start means the controls are not yet
        /// built, so calls made before that are skipped.
        /// </summary>
        private void Raido_Checked(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Raido_Checked");

            if (Front_Start == null)
            {
                return;
            }

            MvMix_Reset(this.SelectFolder, false);
        }

        /// <summary>
        /// Depth-first walk of the visual tree that yields each matching child before the matches
        /// beneath it.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Searches every video group of the main window's controller, front or rear lists only,
        /// for a video whose built path matches File ignoring case. The first match is returned,
        /// and null means none was found.
        /// </summary>
        private FENLEVELVideo? GetVideoFile(string File, bool is_front)
        {
            File = File.ToLower();
            string _file = string.Empty;
            foreach (VideoGroup vg in MainWindow.main._controller.Videos)
            {
                foreach (FENLEVELVideo v in is_front ? vg.Front.ListVideo : vg.Rear.ListVideo)
                {
                    _file = string.Empty;
                    if ((is_front ? v.Item.GetFrontFilePath(ref _file) : v.Item.GetRearFilePath(ref _file)) && _file.ToLower().Equals(File))
                    {
                        return v;
                    }
                }
            }

            return null;
        }

        private async Task<System.Drawing.Size> GetVideoFrameSize(FENLEVELVideo video)
        {
            List<string> propertyKeys = new List<string>();
            propertyKeys.Add("System.Video.FrameRate");
            propertyKeys.Add("System.Video.FrameHeight");
            propertyKeys.Add("System.Video.FrameWidth");
            var imageProperties = await video.parseInfo.storage.Properties.RetrievePropertiesAsync(propertyKeys);
            // Reads width and height from the shell properties of the source file. A missing
            // property makes the cast throw, so callers need their own try or catch; GetThumbnail
            // catches it and returns an info with no thumbnail.
            return new System.Drawing.Size((int)(UInt32)imageProperties["System.Video.FrameWidth"], (int)(UInt32)imageProperties["System.Video.FrameHeight"]);
        }

        /// <summary>
        /// Always returns an info whose ImgControl is set first, so DisplayThumbnail can clear that
        /// control when anything fails and Thumbnail stays null. The frame at 0 s is taken at width
        /// 200, with the height kept in the source aspect ratio; for example, 1920x1080 gives 200 /
        /// 1.778, which becomes 112. The frame is decoded, re-encoded as PNG, loaded into
        /// System.Drawing and converted to a WPF image.
        /// </summary>
        private async Task<MovieInfo?> GetThumbnail(string File, bool is_front, System.Windows.Controls.Image? img)
        {
            MovieInfo info = new MovieInfo(File);
            try
            {
                info.ImgControl = img;
                var video = GetVideoFile(File, is_front);
                if (video == null)
                {
                    return info;
                }
                var mediaClip = await MediaClip.CreateFromFileAsync(video.parseInfo.storage);
                var composition = new MediaComposition();
                composition.Clips.Add(mediaClip);

                var frameSize = await GetVideoFrameSize(video);
                var ratio = (float)frameSize.Width / frameSize.Height;
                int displaySizeWidth = 200;
                int displaySizeHeight = (int)(displaySizeWidth / ratio);

                using var thumbnailStream = await composition.GetThumbnailAsync(TimeSpan.FromSeconds(0), displaySizeWidth, displaySizeHeight, VideoFramePrecision.NearestFrame);
                using var thumbnailClone = thumbnailStream.CloneStream();
                var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(thumbnailClone);
                var thumbnail = await decoder.GetSoftwareBitmapAsync();

                System.Drawing.Bitmap? bm = null;
                using (InMemoryRandomAccessStream outStream = new InMemoryRandomAccessStream())
                {
                    var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId, outStream);
                    encoder.SetSoftwareBitmap(thumbnail);
                    await encoder.FlushAsync();

                    // System.Drawing.Bitmap reads from outStream, so it is converted before the
                    // stream is disposed. Width and Height are read after that, once the image
                    // has been decoded.
                    bm = new System.Drawing.Bitmap(outStream.AsStream());
                    info.Thumbnail = BitmapToImageSource(bm);
                    outStream.Dispose();
                }
                info.FrameWidth = bm.Width;
                info.FrameHeight = bm.Height;
                return info;
            }
            catch (Exception)
            {
                Console.WriteLine("errr");
            }
            return info;
        }

        /// <summary>
        /// BitmapCacheOption.OnLoad makes EndInit read the whole stream, so the image no longer
        /// needs the memory stream once the using block disposes it.
        /// </summary>
        private BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                return bitmapimage;
            }
        }

        /// <summary>
        /// Expects tasks that have already completed; the callers await Task.WhenAll first, so
        /// Result does not block. Each slot is resized to its thumbnail's aspect ratio before its
        /// image is set, and a missing thumbnail clears the slot.
        /// </summary>
        public void DisplayThumbnail(List<Task<MovieInfo>> task_thumb)
        {
            foreach (var task in task_thumb)
            {
                MovieInfo info = task.Result;

                if (info.Thumbnail == null)
                {
                    info.ImgControl.Source = null;
                    continue;
                }
                float rate = (float)info.FrameWidth / info.FrameHeight;
                change_thumbnail_size_aspected(info.ImgControl, rate);
                info.ImgControl.Source = info.Thumbnail;
            }
        }

        /// <summary>
        /// The Image must sit directly in a Border. Both heights become the border width divided by
        /// rate; for example, a width of 300 at rate 1.778 gives 168.75.
        /// </summary>
        private static void change_thumbnail_size_aspected(System.Windows.Controls.Image ImageBox, float rate)
        {
            var parentSpace = ImageBox.Parent as Border;
            float height = (float)(parentSpace.ActualWidth / rate);
            ImageBox.Height = height;
            parentSpace.Height = height;
        }

        /// <summary>
        /// Event maps to group 1, Manual to group 2, and anything else to 0, which selects the
        /// Always data.
        /// </summary>
        private ObservableCollection<ListData> getDataSourceForDate()
        {
            var group = 0;
            if (rdoEvent.IsChecked == true)
            {
                group = 1;
            }
            else if (rdoManual.IsChecked == true)
            {
                group = 2;
            }
            return getDataSourceForDateGroup(group);
        }

        private ObservableCollection<ListData> getDataSourceForTime()
        {
            var group = 0;
            if (rdoEvent.IsChecked == true)
            {
                group = 1;
            }
            else if (rdoManual.IsChecked == true)
            {
                group = 2;
            }
            return getDataSourceForTimeGroup(group);
        }

        /// <summary>
        /// Group 1 takes the Impact collection and group 2 the Manual one; any other value keeps
        /// the Always collection. The shared collection from SingletonClass is returned itself, not
        /// a copy.
        /// </summary>
        private static ObservableCollection<ListData> getDataSourceForDateGroup(int dataGroup)
        {
            var all = SingletonClass.GetInstance();
            var dateData = all.Always_Date_VideoFile;
            switch (dataGroup)
            {
                case 1:
                    dateData = all.Impact_Date_VideoFile;
                    break;
                case 2:
                    dateData = all.Manual_Date_VideoFile;
                    break;
            }
            return dateData;
        }

        private static ObservableCollection<ListData> getDataSourceForTimeGroup(int dataGroup)
        {
            var all = SingletonClass.GetInstance();
            var timeData = all.Always_Time_Video_All;
            switch (dataGroup)
            {
                case 1:
                    timeData = all.Impact_Time_Video_All;
                    break;
                case 2:
                    timeData = all.Manual_Time_Video_All;
                    break;
            }
            return timeData;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Closing through the command raises Window_Closing, which hides the window instead of
        /// closing it.
        /// </summary>
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
    }
}
