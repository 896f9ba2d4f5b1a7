/*
 * Exports the GPS track recorded in dashcam clip files to a GPX, KML or CSV file, for a range of
 * date entries that the user picks from one recording category (the VideoType in EDRListSelect).
 * MetroWindow_Activated fills two code-built combo boxes from the singleton's date collection, and
 * the selection handlers keep the end list limited to entries at or after the chosen start.
 * ButtonExecute_Click asks for an output path, then runs one of three writers on a background
 * thread while a modal progress window is shown. Each writer calls GpsSensorData_Get per clip,
 * which parses the clip into the shared 128-slot GPSLG array and smooths jumps through
 * FixNoiseGPS. Cancelling goes through the shared _isThreadStop flag and the progress window's
 * cancelGPS event, which also deletes the partial output file.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Moto_DR_Player.MenuFuction.GPSLogSaveWindow
{
    /// <summary>
    /// GPSLogSaveWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GPSLogSaveWindow : System.Windows.Window
    {
        /// <summary>
        /// Pairs a display label with a file name; ToString supplies what a list control shows for
        /// the item.
        /// </summary>
        public class StartEnd
        {
            private string _Display;
            private string _FileName;
            public string DisplayString { get { return _Display; } set { _Display = value; } }
            public string FileNameString { get { return _FileName; } set { _FileName = value; } }

            public override string ToString()
            {
                // A null label shows as an empty entry rather than the type name that
                // object.ToString would give.
                return _Display ?? "";
            }
        }

        /// <summary>
        /// One entry of the start and end combo boxes. text is the date label copied from the
        /// singleton's date collection, and BaseIndex is that entry's position in the collection
        /// when the list was built. The writers use the two BaseIndex values as an inclusive loop
        /// range, so they are valid only while the collection keeps the same order.
        /// </summary>
        public class LogSelectList
        {

            private string _FName;
            private int _BaseIndex;
            private long _DateTick;
            public string text
            {
                get { return _FName; }
                set { _FName = value; }
            }
            public int BaseIndex
            {
                get { return _BaseIndex; }
                set { _BaseIndex = value; }
            }
            public long DateTick
            {
                get { return _DateTick; }
                set { _DateTick = value; }
            }
            /// <summary>
            /// The combo boxes show the label through this override, as no DisplayMemberPath is set
            /// on them.
            /// </summary>
            public override string ToString()
            {
                return _FName ?? "";
            }
        }
        /// <summary>
        /// Carries the last sample of one clip into the noise check of the next clip. The writers
        /// create a fresh one for each date entry, so the carry-over never crosses from one date to
        /// the next.
        /// </summary>
        public class GPSItem
        {
            public int Hour;
            public int Minute;
            public int Second;
            public float lat;
            public float lon;
        }

        /// <summary>
        /// Registered as IsCancel with a default of false. It is set to true when the window is
        /// closed, cancelled or an export fails, and set to false only after an export that
        /// finished without cancel and with a result other than 1.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.Register("IsCancel", typeof(bool), typeof(GPSLogSaveWindow),
            new PropertyMetadata(false, OnIsCancelChanged));
        public bool IsCancel
        {
            get => (bool)this.GetValue(IsCancelProperty);
            set => this.SetValue(IsCancelProperty, value);
        }

        /// <summary>
        /// Changes need no reaction; the callback is empty.
        /// </summary>
        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// The property is registered as FolderSelect, while its CLR wrapper is named
        /// EDRFolderSelect. ButtonExecute_Click copies the value into folderPath before it starts
        /// the export.
        /// </summary>
        public static readonly DependencyProperty FolderSelectProperty =
            DependencyProperty.Register("FolderSelect", typeof(string), typeof(GPSLogSaveWindow),
            new PropertyMetadata("", OnFolderSelectChange));

        public string EDRFolderSelect
        {
            get => (string)this.GetValue(FolderSelectProperty);
            set => this.SetValue(FolderSelectProperty, value);
        }

        private static void OnFolderSelectChange(DependencyObject obj, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// Registered as ListSelect with default VideoType.Always. It selects which pair of
        /// singleton collections (date list and clip list) both MetroWindow_Activated and the
        /// writers read.
        /// </summary>
        public static readonly DependencyProperty ListSelectProperty =
    DependencyProperty.Register("ListSelect", typeof(VideoType), typeof(GPSLogSaveWindow),
    new PropertyMetadata(VideoType.Always, OnListSelectChange));

        public VideoType EDRListSelect
        {
            get => (VideoType)this.GetValue(ListSelectProperty);
            set => this.SetValue(ListSelectProperty, value);
        }

        private static void OnListSelectChange(DependencyObject obj, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// One sample slot: the three sensor axes and the parsed position/time record of a single
        /// GPS entry.
        /// </summary>
        private class GPSDATA_LOG
        {
            public GSENSOR_DATA Sensor_Data;
            public RMCINFO Rmc_Data;

            public GPSDATA_LOG()
            {
                Sensor_Data = new GSENSOR_DATA();
                Rmc_Data = new RMCINFO();
            }
        }
        /// <summary>
        /// The buffer shared by GpsSensorData_Get, FixNoiseGPS and the writers. Each clip
        /// overwrites slots 0..num-1 and the writer reads them straight away. Slots are created in
        /// MetroWindow_Loaded, so no export may run before the window has loaded, and only one
        /// export thread may use the buffer at a time.
        /// </summary>
        private GPSDATA_LOG[] GPSLG = new GPSDATA_LOG[128];

        /// <summary>
        /// Both lists hold the same LogSelectList objects as m_data_list. StartList keeps every
        /// entry, while UpdateRange rebuilds EndList to the entries from m_start_at onward.
        /// </summary>
        public List<LogSelectList> StartList = new List<LogSelectList>();
        public List<LogSelectList> EndList = new List<LogSelectList>();
        /// <summary>
        /// The full, ordered list of entries. m_start_at and m_end_at index into it, and IndexOf
        /// matches by reference because all three lists share the objects.
        /// </summary>
        List<LogSelectList> m_data_list = new List<LogSelectList>();

        /// <summary>
        /// While true, both SelectionChanged handlers ignore events, so that changes made by code
        /// to ItemsSource or SelectedIndex are not handled as user choices.
        /// </summary>
        private bool m_is_data_source_changed = false;
        /// <summary>
        /// Positions of the chosen start and end inside m_data_list, as opposed to StartIndex and
        /// EndIndex, which are combo box indexes.
        /// </summary>
        int m_start_at;
        int m_end_at;

        /// <summary>
        /// The current export thread. _isThreadStop is true whenever no export should run. It is
        /// cleared just before a thread starts and set again by cancel or by a new export, and the
        /// writers poll it before each clip.
        /// </summary>
        private Thread _gpsThread;
        bool _isThreadStop = true;

        /// <summary>
        /// Jump threshold for the noise filter. CalculateDistance returns kilometres, so a move of
        /// 10 km or more between samples counts as a jump.
        /// </summary>
        public const int DISTANCE_NOISE = 10;
        /// <summary>
        /// How many following samples FixNoiseGPS and checkNoise look at to confirm a jump.
        /// </summary>
        public const int NUM_OF_SECOND_CHECK = 8;

        /// <summary>
        /// When true, the next activation rebuilds the combo boxes and lists. MetroWindow_Activated
        /// clears it, and GPSLogSave_Reset sets it again.
        /// </summary>
        public bool NextActivate = true;
        /// <summary>
        /// Counts DoEvents calls, so that the message pump runs only on every second call. It is
        /// reset at each export and each rebuild.
        /// </summary>
        public int TotalLoopCount = 0;

        /// <summary>
        /// Selected indexes of the start and end combo boxes; -1 means nothing is selected yet.
        /// </summary>
        public int StartIndex = 0;
        public int EndIndex = 0;
        /// <summary>
        /// Created once in MetroWindow_Loaded and reused for every export; its cancelGPS event is
        /// hooked in ButtonExecute_Click.
        /// </summary>
        private GPSLogWriteProgressWindow GPSLogProgressWindow;
        private string folderPath;
        /// <summary>
        /// These combo boxes are built in code by MetroWindow_Activated and placed into
        /// Start_File_Parent and End_File_Parent. RemoveCombo sets both to null.
        /// </summary>
        private System.Windows.Controls.ComboBox Start_File;
        private System.Windows.Controls.ComboBox End_File;
        /// <summary>
        /// Output lines buffered by the writers. Each writer clears both lists before it starts.
        /// trkpt is filled per valid sample, and wpt_str is written by the KML writer ahead of its
        /// placemark.
        /// </summary>
        private List<string> trkpt = new List<string>();
        private List<string> wpt_str = new List<string>();
        /// <summary>
        /// Path of the file being written. The cancel handler deletes this path, so it is set
        /// before the export thread starts.
        /// </summary>
        private string outputFilePath = string.Empty;
        public GPSLogSaveWindow()
        {
            InitializeComponent();
            NextActivate = true;
            StartIndex = 0;
            EndIndex = 0;
        }

        /// <summary>
        /// Creates the progress window owned by this window's host window and selects GPX as the
        /// default format. It then creates and zeroes all 128 GPSLG slots, which GpsSensorData_Get
        /// later writes into without allocating.
        /// </summary>
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GPSLogProgressWindow = new GPSLogWriteProgressWindow();
            GPSLogProgressWindow.Owner = Window.GetWindow(this);
            GPX.IsChecked = true;

            for (int i = 0; i < 128; i++)
            {
                GPSLG[i] = new GPSDATA_LOG();
                GPSLG[i].Sensor_Data.x = 0;
                GPSLG[i].Sensor_Data.y = 0;
                GPSLG[i].Sensor_Data.z = 0;

                GPSLG[i].Rmc_Data.Status = (char)0;
                GPSLG[i].Rmc_Data.Hour = 0;
                GPSLG[i].Rmc_Data.Minute = 0;
                GPSLG[i].Rmc_Data.Second = 0;
                GPSLG[i].Rmc_Data.NSInd = (char)0;
                GPSLG[i].Rmc_Data.Latitude = 0;
                GPSLG[i].Rmc_Data.EWInd = (char)0;
                GPSLG[i].Rmc_Data.Longitude = 0;
                GPSLG[i].Rmc_Data.Speed = 0;
                GPSLG[i].Rmc_Data.Angle = 0;
                GPSLG[i].Rmc_Data.Asltitude = 0;
                GPSLG[i].Rmc_Data.Year = 0;
                GPSLG[i].Rmc_Data.Month = 0;
                GPSLG[i].Rmc_Data.Day = 0;
                GPSLG[i].Rmc_Data.width = 0;
                GPSLG[i].Rmc_Data.height = 0;
            }
        }

        /// <summary>
        /// The close is cancelled and the window is only hidden, so the same instance and its
        /// progress window are reused. RemoveCombo drops the combo boxes. New ones are built on a
        /// later activation only once NextActivate is true again.
        /// </summary>
        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsCancel = true;
            this.Visibility = Visibility.Hidden;
            e.Cancel = true;
            RemoveCombo();
        }

        /// <summary>
        /// Minimizing this window minimizes its owner too, so the two are not left in different
        /// states.
        /// </summary>
        private void MetroWindow_StateChanged(object sender, EventArgs e)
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
        /// Prepares the hidden window for reuse: the next activation rebuilds the combo boxes, the
        /// execute button stays off until a selection is made, and GPX is preselected.
        /// </summary>
        public void GPSLogSave_Reset()
        {
            NextActivate = true;
            StartIndex = 0;
            EndIndex = 0;

            ButtonExecute.IsEnabled = false;
            GPX.IsChecked = true;
        }

        /// <summary>
        /// Walks the visual tree depth-first and takes the Tag of the first checked radio button it
        /// reaches. Convert.ToInt32 turns a null Tag into 0, and a Tag that is not numeric throws.
        /// </summary>
        private void Raido_Checked(object sender, RoutedEventArgs e)
        {
            int tag = 0;
            bool isSelected = false;
            foreach (var radioButton in FindVisualChildren<RadioButton>(this))
            {
                if(radioButton.IsChecked == true)
                {
                    tag = Convert.ToInt32(radioButton.Tag);
                    isSelected = true;
                    break;
                }
            }

            if (isSelected && tag != 0)
            {
            }
        }

        /// <summary>
        /// A lazy, recursive depth-first walk. A matching element is yielded before its own
        /// descendants, and matches nested inside a match are yielded too. A null root yields
        /// nothing.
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
        /// Builds a suggested file name from the two selected dates and shows a save dialog. It
        /// picks the writer from the extension that comes back, stops any earlier export thread,
        /// starts a new one and then blocks in the modal progress window until that thread or a
        /// cancel closes it.
        /// </summary>
        private void ButtonExecute_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog save = new SaveFileDialog();

            save.Title = Moto_DR_Player.Properties.Resources.GPSLog_SaveDialog_Title;
            save.InitialDirectory = "";

            System.Nullable<bool> isGpxChecked = GPX.IsChecked;

            save.Filter = Moto_DR_Player.Properties.Resources.GPSLog_SaveDialog_Filter;

            // Both combo boxes must have a selection, because a SelectedIndex of -1 would throw
            // here. The execute button is enabled only by the selection handlers, which set both
            // indexes.
            LogSelectList startList = this.StartList[this.Start_File.SelectedIndex];
            LogSelectList endList = this.EndList[this.End_File.SelectedIndex];

            DateTime startDateTime;
            DateTime endDateTime;
            string dateString = "Untitled";

            // When both labels parse as dates, the name becomes G_ followed by the start and end
            // stamps, each 14 digits in the yyyyMMddHHmmss form. If either label does not parse,
            // the name is Untitled.
            if (DateTime.TryParse(startList.text, out startDateTime) && DateTime.TryParse(endList.text, out endDateTime))
            {
                dateString = "G_" + startDateTime.ToString("yyyyMMddHHmmss") + "_" + endDateTime.ToString("yyyyMMddHHmmss");
            }

            // FilterIndex is 1-based, so the filter resource must list the GPX, KML and CSV
            // patterns in that order for the preselected filter to match the suggested extension.
            if (isGpxChecked == true)
            {
                save.FileName = dateString + ".gpx";
                save.FilterIndex = 1;
            }
            else if(KML.IsChecked == true)
            {
                save.FileName = dateString + ".kml";
                save.FilterIndex = 2;
            }
            else
            {
                save.FileName = dateString + ".csv";
                save.FilterIndex = 3;
            }

            // A cancelled dialog ends the click before any thread or file is touched.
            if (save.ShowDialog() != true)
            {
                return;
            }

            // The format comes from the extension the user left in the dialog, not from the radio
            // buttons. The comparison is case-sensitive, so a name ending in .GPX matches none of
            // the three and the click ends without an export.
            bool isGPX = false;
            bool isKML = false;
            if (Path.GetExtension(save.FileName) == ".gpx")
            {
                isGPX = true;
            }
            else if (Path.GetExtension(save.FileName) == ".kml")
            {
                isKML = true;
            }
            else if (Path.GetExtension(save.FileName) == ".csv")
            {
                //do nothing
            }
            else
            {
                return;
            }

            // Any earlier export thread is stopped and waited for before a new one starts, so two
            // writers never share trkpt and GPSLG.
            if (_gpsThread != null)
            {
                _isThreadStop = true;
                _gpsThread.Join();
                _gpsThread = null;
            }

            // Set before the thread starts, so that a cancel during this run deletes this run's
            // file.
            outputFilePath = save.FileName;
            // Read here on the UI thread, because a dependency property may only be read on the
            // thread that owns the window; the lambda captures the copies.
            VideoType videoType = this.EDRListSelect;

            folderPath = this.EDRFolderSelect;

            // The thread body runs the chosen writer. On result 1 it deletes the file, and it then
            // reports back on the UI thread unless it was stopped.
            _gpsThread = new Thread(() =>
            {
                // Restarts the DoEvents counter so that the every-second-call pumping begins in
                // step for this run.
                TotalLoopCount = 0;
                // Starting at 1 means an exception thrown before a writer returns still counts as
                // a failure in the UI report below.
                int ret = 1;

                try
                {
                    if (isGPX == true)
                    {
                        ret = GPX_FileWrite(outputFilePath, startList, endList, videoType);
                    }
                    else if (isKML == true)
                    {
                        ret = KML_FileWrite(outputFilePath, startList, endList, videoType);
                    }
                    else
                    {
                        ret = CSV_FileWrite(outputFilePath, startList, endList, videoType);
                    }

                    // The writers return 1 when they fail, so the partly written file is removed.
                    if (ret == 1)
                    {
                        Common.Log(string.Format("Output fail, remove file"));
                        if (File.Exists(outputFilePath))
                        {
                            File.Delete(outputFilePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged, and ret keeps its value from before the throw.
                    Common.Log(ex.Message);
                }

                // A stopped writer leaves the closing to the cancel, so it cannot close a later run.
                if (_isThreadStop) return;
                // The progress window and this window's properties belong to the UI thread, so the
                // result is applied there.
                Common.runOnUIThread(() =>
                {
                    // Success needs both a writer result other than 1 and no cancel in the
                    // progress window.
                    if (!GPSLogProgressWindow.IsCancel && ret != 1)
                    {
                        IsCancel = false;
                    }
                    else
                    {
                        IsCancel = true;
                    }

                    // Enables this window again and shows the success message over the progress
                    // window. A failure without a cancel shows the error message instead.
                    this.IsEnabled = true;
                    if(IsCancel == false)
                    {
                        MessageBox.Show(GPSLogProgressWindow, Moto_DR_Player.Properties.Resources.GPSCompleted, Moto_DR_Player.Properties.Resources.GPSLog_Title,
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else if (!GPSLogProgressWindow.IsCancel)
                    {
                        // Without a cancel, only a failed write (ret 1) lands here.
                        MessageBox.Show(GPSLogProgressWindow, Moto_DR_Player.Properties.Resources.GPSLog_SaveFailed, Moto_DR_Player.Properties.Resources.Error,
                                          MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // Closing the progress window ends its ShowDialog call, which lets
                    // ButtonExecute_Click return.
                    GPSLogProgressWindow.GPSLogWrite_ProgressClose();
                    this.Visibility = Visibility.Hidden;
                    this.Owner.Focus();
                });

            });

            // Cleared just before Start, so the new thread does not see the true value left by the
            // previous run or by the stop above.
            _isThreadStop = false;
            _gpsThread.Start();
            // The handler is removed before it is added, so it stays attached exactly once while
            // the same progress window is reused across exports.
            GPSLogProgressWindow.cancelGPS -= this.GPSLogProgressWindow_cancelGPS;
            GPSLogProgressWindow.cancelGPS += this.GPSLogProgressWindow_cancelGPS;
            // ShowDialog blocks this handler until the progress window closes. The thread is
            // already running by then, and its UI-thread callbacks are served by the dialog's
            // message loop.
            GPSLogProgressWindow.GPSLogWrite_ProgressReset();
            GPSLogProgressWindow.ShowDialog();
        }

        /// <summary>
        /// Runs when the progress window raises cancelGPS. It stops the writer, deletes the output
        /// file now and again later, then closes the progress window and hides this window with
        /// IsCancel set.
        /// </summary>
        private void GPSLogProgressWindow_cancelGPS(object sender, EventArgs e)
        {
            // The writer loops see the flag at the next clip and return.
            _isThreadStop = true;
            try
            {
                Common.Log(string.Format("User cancel, remove file"));
                // The file is deleted now and again after 1.5 s. The stopping writer may still hold
                // the handle.
                Task.Delay(1500).ContinueWith(t =>
                {
                    try
                    {
                        if (File.Exists(outputFilePath))
                        {
                            File.Delete(outputFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log(ex.Message);
                    }
                });
                // This immediate delete can fail while the writer still holds the file, which is
                // why the delayed one above exists. Failures of either are only logged.
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
            try
            {
                // Closing the progress window here also ends the ShowDialog in
                // ButtonExecute_Click. The stopped thread skips its own close because
                // _isThreadStop is set.
                GPSLogProgressWindow.GPSLogWrite_ProgressClose();
                IsCancel = true;
                this.Visibility = Visibility.Hidden;
                this.Owner.Focus();
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
        }

        /// <summary>
        /// Writes a CSV with one row per valid sample. A first pass over the inclusive BaseIndex
        /// range counts clips for the progress total, and a second pass parses each clip and
        /// buffers rows in trkpt. The header and rows are written only after that second pass.
        /// Returns 0 on success and 1 on an exception.
        /// </summary>
        private int CSV_FileWrite(string FilePath, LogSelectList sl, LogSelectList el, VideoType videoType)
        {
            int ret = 1;
            ObservableCollection<ListData> lsList = null;
            ListData lsDate = null;
            int Hour = 0;
            int Minute = 0;
            int Second = 0;
            int num = 0;

            int LogIndex, totalWriteCount = 0;
            string FileName;
            SingletonClass single = SingletonClass.GetInstance();

            // Counts the clips of every date entry from start to end inclusive. If the end
            // BaseIndex is below the start, the loop is empty and the total stays 0.
            for (int i = sl.BaseIndex; i < el.BaseIndex + 1; i++)
            {
                switch (videoType)
                {
                    case VideoType.Always:
                        lsDate = single.Always_Date_VideoFile[i];
                        lsList = single.Always_Time_Video_All;
                        break;

                    case VideoType.Impact:
                        lsDate = single.Impact_Date_VideoFile[i];
                        lsList = single.Impact_Time_Video_All;
                        break;

                    case VideoType.Manual:
                        lsDate = single.Manual_Date_VideoFile[i];
                        lsList = single.Manual_Time_Video_All;
                        break;
                }

                // Entries in the RearOnly state are skipped in both passes, so the count and the
                // work agree.
                if(lsDate.State != FileState.RearOnly)
                {
                    // The clips of a date entry are the items in the category's full clip list
                    // that share its RecIndex.
                    totalWriteCount += lsList.Where(s => s.RecIndex == lsDate.RecIndex).Count();
                }
            }

            int progressValue = 0;
            string progressMsg = "";


            trkpt.Clear();
            wpt_str.Clear();
            // The min/max trackers start outside any valid range, so the first accepted coordinate
            // replaces them.
            double lat_min = 10000;
            double lon_min = 10000;
            double lat_max = -10000;
            double lon_max = -10000;

            try
            {
                // File.Delete does not throw for a missing file. The Exists check then confirms
                // that the old file is gone before a new one is created.
                System.IO.File.Delete(FilePath);
                if (false == System.IO.File.Exists(FilePath))
                {
                    Encoding utf8Encoding = Encoding.GetEncoding("UTF-8");
                    using (var fileStream = new System.IO.StreamWriter(FilePath, false, utf8Encoding))
                    {
                        // The second pass repeats the lookup of the first so that it visits the
                        // same clips in the same order.
                        for (LogIndex = sl.BaseIndex; LogIndex < el.BaseIndex + 1; LogIndex++)
                        {
                            switch (videoType)
                            {
                                case VideoType.Always:
                                    lsDate = single.Always_Date_VideoFile[LogIndex];
                                    lsList = single.Always_Time_Video_All;
                                    break;

                                case VideoType.Impact:
                                    lsDate = single.Impact_Date_VideoFile[LogIndex];
                                    lsList = single.Impact_Time_Video_All;
                                    break;

                                case VideoType.Manual:
                                    lsDate = single.Manual_Date_VideoFile[LogIndex];
                                    lsList = single.Manual_Time_Video_All;
                                    break;
                            }

                            if (lsDate.State != FileState.RearOnly)
                            {
                                // A fresh carry-over item per date entry: the first clip of each
                                // date has no earlier sample to be checked against.
                                GPSItem previousItem = new GPSItem();
                                foreach (var item in lsList.Where(s => s.RecIndex == lsDate.RecIndex))
                                {
                                    // Checked before each clip. A stop returns at once, and the
                                    // using block disposes the writer, leaving a file that holds
                                    // only what has already been flushed.
                                    if (_isThreadStop)
                                    {
                                        return ret;
                                    }
                                    FileName = FileName_Get(item);
                                    // The start time comes from the clip's file name. The
                                    // two-space prefix stays part of the name that Get_Start_Time
                                    // slices unless item.FileName contains a directory, which
                                    // Path.GetFileName strips together with the prefix.
                                    ret = Get_Start_Time(ref Hour, ref Minute, ref Second, "  " + item.FileName);
                                    if (ret == 0)
                                    {
                                        // On success GPSLG[0..num-1] holds this clip's samples,
                                        // and previousItem now holds its last sample for the next
                                        // clip.
                                        ret = GpsSensorData_Get(FileName, ref num, ref Hour, ref Minute, ref Second, previousItem);
                                        if (ret == 0)
                                        {
                                            for (int i = 0; i < num; i++)
                                            {
                                                // Builds two quoted fields, a date and a time. The
                                                // year is stored as two digits and gets "20"
                                                // prepended, and every part is zero-padded, so a
                                                // month of 3 is written as 03.
                                                string strUTCTime = "\"20" + GPSLG[i].Rmc_Data.Year.ToString("00") + "-" + GPSLG[i].Rmc_Data.Month.ToString("00") + "-"
                                                                   + GPSLG[i].Rmc_Data.Day.ToString("00") + "\",\"" + GPSLG[i].Rmc_Data.Hour.ToString("00") + ":" + GPSLG[i].Rmc_Data.Minute.ToString("00") + ":" 
                                                                   + GPSLG[i].Rmc_Data.Second.ToString("00") + "\"";

                                                // A sample is kept only if neither coordinate is 0,
                                                // the latitude lies in [-90, 90] and the longitude
                                                // in [-180, 180).
                                                if (GPSLG[i].Rmc_Data.Latitude != 0 && GPSLG[i].Rmc_Data.Longitude != 0 && GPSLG[i].Rmc_Data.Latitude <= 90 && GPSLG[i].Rmc_Data.Latitude >= -90 && GPSLG[i].Rmc_Data.Longitude < 180 && GPSLG[i].Rmc_Data.Longitude >= -180)
                                                {
                                                    double lat = GPSLG[i].Rmc_Data.Latitude;
                                                    double lon = GPSLG[i].Rmc_Data.Longitude;
                                                    // Row order is date, time, latitude, longitude, then
                                                    // a constant 0 for altitude with a leading space.
                                                    // G17 with the invariant culture writes the full
                                                    // double with a dot as the decimal separator.
                                                    string trkptLine = strUTCTime + "," + lat.ToString("G17", CultureInfo.InvariantCulture) + "," + lon.ToString("G17", CultureInfo.InvariantCulture) + ", 0";
                                                    trkpt.Add(trkptLine);
                                                    if (lat_min > GPSLG[i].Rmc_Data.Latitude) lat_min = GPSLG[i].Rmc_Data.Latitude;
                                                    if (lon_min > GPSLG[i].Rmc_Data.Longitude) lon_min = GPSLG[i].Rmc_Data.Longitude;
                                                    if (lat_max < GPSLG[i].Rmc_Data.Latitude) lat_max = GPSLG[i].Rmc_Data.Latitude;
                                                    if (lon_max < GPSLG[i].Rmc_Data.Longitude) lon_max = GPSLG[i].Rmc_Data.Longitude;
                                                }
                                            }
                                        }
                                    }
                                    // Counts every clip, including those whose name or data did
                                    // not parse, so the progress reaches the total from the first
                                    // pass.
                                    progressValue++;
                                    Common.runOnUIThread(() =>
                                    {
                                        // Integer percent, truncated: 3 clips of 8 give 37. A
                                        // total of 0 is not reached here, because this loop runs
                                        // only when the first pass counted clips.
                                        int result = (int)((double)progressValue / totalWriteCount * 100);
                                        GPSLogProgressWindow.GPSLogWrite_ProgressSet(result);
                                        progressMsg = result.ToString() + "%, " + progressValue.ToString() + " / " + totalWriteCount.ToString();
                                        GPSLogProgressWindow.GPSLogWrite_ProgressMsgSet(progressMsg);
                                    });
                                }
                            }
                        }

                        // Five column names, matching the five values in each buffered row.
                        string strWrite = "\"Date\",\"Time\",\"Latitude\",\"Longitude\",\"Altitude\"";
                        fileStream.WriteLine(strWrite);
                        foreach (var s in trkpt)
                        {
                            // DoEvents pumps the dispatcher of the calling thread on every second
                            // call while the rows are written.
                            DoEvents();
                            fileStream.WriteLine(s);
                        }
                        fileStream.Close();
                    }
                    // Success is reported even when no row passed the filter, leaving a file with
                    // only the header.
                    ret = 0;
                }
            }
            catch (Exception ex)
            {
                // Any I/O or parsing exception in the block is logged, and the result becomes 1 so
                // that the caller deletes the file.
                Common.Log(ex.Message);
                ret = 1;
            }

            return ret;
        }
        /// <summary>
        /// Writes a KML document with one LineString placemark holding every valid sample. It
        /// counts clips like the CSV writer, writes the fixed style header before parsing, buffers
        /// coordinates in trkpt, then writes the placemark and closing tags. Returns 0 on success
        /// and 1 on an exception.
        /// </summary>
        private int KML_FileWrite(string FilePath, LogSelectList sl, LogSelectList el, VideoType videoType)
        {
            int ret = 1;
            ObservableCollection<ListData> lsList = null;
            ListData lsDate = null;
            int Hour = 0;
            int Minute = 0;
            int Second = 0;
            int num = 0;

            int LogIndex, totalWriteCount = 0;
            string FileName;
            SingletonClass single = SingletonClass.GetInstance();

            for (int i = sl.BaseIndex; i < el.BaseIndex + 1; i++)
            {
                switch (videoType)
                {
                    case VideoType.Always:
                        lsDate = single.Always_Date_VideoFile[i];
                        lsList = single.Always_Time_Video_All;
                        break;

                    case VideoType.Impact:
                        lsDate = single.Impact_Date_VideoFile[i];
                        lsList = single.Impact_Time_Video_All;
                        break;

                    case VideoType.Manual:
                        lsDate = single.Manual_Date_VideoFile[i];
                        lsList = single.Manual_Time_Video_All;
                        break;
                }

                if (lsDate.State != FileState.RearOnly)
                {
                    totalWriteCount += lsList.Where(s => s.RecIndex == lsDate.RecIndex).Count();
                }
            }

            int progressValue = 0;
            string progressMsg = "";


            trkpt.Clear();
            wpt_str.Clear();
            double lat_min = 10000;
            double lon_min = 10000;
            double lat_max = -10000;
            double lon_max = -10000;

            try
            {
                System.IO.File.Delete(FilePath);
                if (false == System.IO.File.Exists(FilePath))
                {
                    Encoding utf8Encoding = Encoding.GetEncoding("UTF-8");
                    using (var fileStream = new System.IO.StreamWriter(FilePath, false, utf8Encoding))
                    {
                        // A verbatim string: its line breaks and indentation go into the file
                        // unchanged.
                        string start_head = @"<?xml version=""1.0"" encoding=""UTF-8""?>
                    <kml xmlns=""http://www.opengis.net/kml/2.2"" xmlns:gx=""http://www.google.com/kml/ext/2.2"" xmlns:kml=""http://www.opengis.net/kml/2.2"" xmlns:atom=""http://www.w3.org/2005/Atom"">
                    <Document>
                        <Style id=""trackstyle"">
                            <LineStyle>
                                <color>ffff0000</color>
                                <width>4</width>
                            </LineStyle>
                        </Style>
                        <gx:CascadingStyle kml:id=""style_highlight"">
                            <styleUrl>https://earth.google.com/balloon_components/base/1.0.20.0/card_template.kml#main</styleUrl>
                            <Style>
                                <IconStyle>
                                    <scale>1.2</scale>
                                    <Icon>
                                        <href>https://earth.google.com/earth/rpc/cc/icon?color=d32f2f&amp;id=2000&amp;scale=4</href>
                                    </Icon>
                                    <hotSpot x=""64"" y=""128"" xunits=""pixels"" yunits=""insetPixels""/>
                                </IconStyle>
                                <LabelStyle>
                                </LabelStyle>
                                <LineStyle>
                                    <width>1.5</width>
                                </LineStyle>
                                <PolyStyle>
                                </PolyStyle>
                                <BalloonStyle>
                                </BalloonStyle>
                            </Style>
                        </gx:CascadingStyle>
                        <gx:CascadingStyle kml:id=""style_normal"">
                            <styleUrl>https://earth.google.com/balloon_components/base/1.0.20.0/card_template.kml#main</styleUrl>
                            <Style>
                                <IconStyle>
                                    <Icon>
                                        <href>https://earth.google.com/earth/rpc/cc/icon?color=d32f2f&amp;id=2000&amp;scale=4</href>
                                    </Icon>
                                    <hotSpot x=""64"" y=""128"" xunits=""pixels"" yunits=""insetPixels""/>
                                </IconStyle>
                                <LabelStyle>
                                </LabelStyle>
                                <LineStyle>
                                </LineStyle>
                                <PolyStyle>
                                </PolyStyle>
                                <BalloonStyle>
                                </BalloonStyle>
                            </Style>
                        </gx:CascadingStyle>
                        <StyleMap id=""point_style"">
                            <Pair>
                                <key>normal</key>
                                <styleUrl>#style_normal</styleUrl>
                            </Pair>
                            <Pair>
                                <key>highlight</key>
                                <styleUrl>#style_highlight</styleUrl>
                            </Pair>
                        </StyleMap>";
                        // Unlike the CSV and GPX writers, the header is written before the clips
                        // are parsed, so a stop during parsing leaves a file holding only this
                        // header.
                        fileStream.WriteLine(start_head);
                        for (LogIndex = sl.BaseIndex; LogIndex < el.BaseIndex + 1; LogIndex++)
                        {
                            switch (videoType)
                            {
                                case VideoType.Always:
                                    lsDate = single.Always_Date_VideoFile[LogIndex];
                                    lsList = single.Always_Time_Video_All;
                                    break;

                                case VideoType.Impact:
                                    lsDate = single.Impact_Date_VideoFile[LogIndex];
                                    lsList = single.Impact_Time_Video_All;
                                    break;

                                case VideoType.Manual:
                                    lsDate = single.Manual_Date_VideoFile[LogIndex];
                                    lsList = single.Manual_Time_Video_All;
                                    break;
                            }

                            if (lsDate.State != FileState.RearOnly)
                            {
                                GPSItem previousItem = new GPSItem();
                                foreach (var item in lsList.Where(s => s.RecIndex == lsDate.RecIndex))
                                {
                                    if (_isThreadStop)
                                    {
                                        return ret;
                                    }
                                    FileName = FileName_Get(item);
                                    ret = Get_Start_Time(ref Hour, ref Minute, ref Second, "  " + item.FileName);
                                    if (ret == 0)
                                    {
                                        ret = GpsSensorData_Get(FileName, ref num, ref Hour, ref Minute, ref Second, previousItem);
                                        if (ret == 0)
                                        {
                                            for (int i = 0; i < num; i++)
                                            {
                                                DateTime trackDateTime;
                                                if (DateTime.TryParse("20" + GPSLG[i].Rmc_Data.Year.ToString("00") + "-" + GPSLG[i].Rmc_Data.Month.ToString("00") + "-" 
                                                    + GPSLG[i].Rmc_Data.Day.ToString("00") + " " + GPSLG[i].Rmc_Data.Hour.ToString("00") + ":" + GPSLG[i].Rmc_Data.Minute.ToString("00") 
                                                    + ":" + GPSLG[i].Rmc_Data.Second.ToString("00"), out trackDateTime))
                                                {
                                                    DateTime localDateTime = trackDateTime.ToLocalTime();
                                                    string strLocalTime = localDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                                }
                                                else if (DateTime.TryParse(FolderSelectClass.parseFileName(item.FileName), out DateTime fileNameDateTime))
                                                {
                                                    var ss = fileNameDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                                                }
                                                else
                                                {
                                                    var ggg = FolderSelectClass.parseFileName(item.FileName).Replace("/", "-");
                                                }

                                                if (GPSLG[i].Rmc_Data.Latitude != 0 && GPSLG[i].Rmc_Data.Longitude != 0 && GPSLG[i].Rmc_Data.Latitude <= 90 && GPSLG[i].Rmc_Data.Latitude >= -90 && GPSLG[i].Rmc_Data.Longitude < 180 && GPSLG[i].Rmc_Data.Longitude >= -180)
                                                {
                                                    double lat = GPSLG[i].Rmc_Data.Latitude;
                                                    double lon = GPSLG[i].Rmc_Data.Longitude;
                                                    // KML coordinates use the order longitude, latitude,
                                                    // altitude. Altitude is always 0, and the leading
                                                    // spaces are trimmed again when the coordinates are
                                                    // joined.
                                                    string trkptLine = "                    " + lon.ToString("G17", CultureInfo.InvariantCulture) + "," + lat.ToString("G17", CultureInfo.InvariantCulture) + ",0";
                                                    trkpt.Add(trkptLine);

                                                    if (lat_min > GPSLG[i].Rmc_Data.Latitude) lat_min = GPSLG[i].Rmc_Data.Latitude;
                                                    if (lon_min > GPSLG[i].Rmc_Data.Longitude) lon_min = GPSLG[i].Rmc_Data.Longitude;
                                                    if (lat_max < GPSLG[i].Rmc_Data.Latitude) lat_max = GPSLG[i].Rmc_Data.Latitude;
                                                    if (lon_max < GPSLG[i].Rmc_Data.Longitude) lon_max = GPSLG[i].Rmc_Data.Longitude;
                                                }
                                            }
                                        }
                                    }
                                    progressValue++;
                                    Common.runOnUIThread(() =>
                                    {
                                        int result = (int)((double)progressValue / totalWriteCount * 100);
                                        GPSLogProgressWindow.GPSLogWrite_ProgressSet(result);
                                        progressMsg = result.ToString() + "%, " + progressValue.ToString() + " / " + totalWriteCount.ToString();
                                        GPSLogProgressWindow.GPSLogWrite_ProgressMsgSet(progressMsg);
                                    });
                                }
                            }
                        }

                        // Any lines in wpt_str go out before the track placemark.
                        foreach (var s in wpt_str)
                        {
                            DoEvents();
                            fileStream.WriteLine(s);
                        }

                        // The placemark name is a fixed literal unless both labels parse as dates.
                        // In that case it becomes the two yyyy-MM-dd HH:mm:ss stamps joined by " -
                        // ".
                        string startEnd = "EDR-21G";
                        if (DateTime.TryParse(sl.text, out DateTime startDateTime) && DateTime.TryParse(el.text, out DateTime endDateTime))
                        {
                            startEnd = startDateTime.ToString("yyyy-MM-dd HH:mm:ss") + " - " + endDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        string strWrite = "\t<Placemark>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t\t<description>All Point</description>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t\t<name>" + startEnd + "</name>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t\t<styleUrl>#trackstyle</styleUrl>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t\t<LineString>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t\t\t<coordinates>";
                        fileStream.WriteLine(strWrite);

                        // The capacity is only a first estimate of 15 characters per point; the
                        // builder grows as needed.
                        StringBuilder sb = new StringBuilder(trkpt.Count * 15);
                        foreach(var s in trkpt)
                        {
                            DoEvents();
                            sb.Append(s.Trim());
                            sb.Append(" ");
                        }
                        // All coordinate tuples go on one line, separated by single spaces and
                        // with a trailing space.
                        fileStream.WriteLine("\t\t\t\t" + sb.ToString());

                        strWrite = "\t\t\t</coordinates>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t\t</LineString>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "\t</Placemark>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "</Document>";
                        fileStream.WriteLine(strWrite);
                        strWrite = "</kml>";
                        fileStream.WriteLine(strWrite);
                        fileStream.Close();
                    }
                    ret = 0;
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
                ret = 1;
            }

            return ret;
        }
        /// <summary>
        /// Writes a GPX 1.1 file with one track segment. Each valid sample becomes a four-line
        /// trkpt element carrying its latitude, longitude, elevation and time. The whole track is
        /// buffered first, because the bounds element in the metadata must come before the points.
        /// Returns 0 on success and 1 on an exception outside the per-clip handler.
        /// </summary>
        private int GPX_FileWrite(string FilePath, LogSelectList sl, LogSelectList el, VideoType videoType)
        {
            int ret = 1;
            ObservableCollection<ListData> lsList = null;
            ListData lsDate = null;
            int Hour = 0;
            int Minute = 0;
            int Second = 0;
            int num = 0;

            int LogIndex, totalWriteCount = 0;
            string FileName;
            SingletonClass single = SingletonClass.GetInstance();

            for (int i = sl.BaseIndex; i < el.BaseIndex + 1; i++)
            {
                switch (videoType)
                {
                    case VideoType.Always:
                        lsDate = single.Always_Date_VideoFile[i];
                        lsList = single.Always_Time_Video_All;
                        break;

                    case VideoType.Impact:
                        lsDate = single.Impact_Date_VideoFile[i];
                        lsList = single.Impact_Time_Video_All;
                        break;

                    case VideoType.Manual:
                        lsDate = single.Manual_Date_VideoFile[i];
                        lsList = single.Manual_Time_Video_All;
                        break;
                }

                if (lsDate.State != FileState.RearOnly)
                {
                    totalWriteCount += lsList.Where(s => s.RecIndex == lsDate.RecIndex).Count();
                }
            }

            int progressValue = 0;
            string progressMsg = "";


            trkpt.Clear();
            wpt_str.Clear();
            double lat_min = 10000;
            double lon_min = 10000;
            double lat_max = -10000;
            double lon_max = -10000;

            try
            {
                System.IO.File.Delete(FilePath);
                if (false == System.IO.File.Exists(FilePath))
                {
                    Encoding utf8Encoding = Encoding.GetEncoding("UTF-8");
                    using (var fileStream = new System.IO.StreamWriter(FilePath, false, utf8Encoding))
                    {
                        for (LogIndex = sl.BaseIndex; LogIndex < el.BaseIndex + 1; LogIndex++)
                        {
                            switch (videoType)
                            {
                                case VideoType.Always:
                                    lsDate = single.Always_Date_VideoFile[LogIndex];
                                    lsList = single.Always_Time_Video_All;
                                    break;

                                case VideoType.Impact:
                                    lsDate = single.Impact_Date_VideoFile[LogIndex];
                                    lsList = single.Impact_Time_Video_All;
                                    break;

                                case VideoType.Manual:
                                    lsDate = single.Manual_Date_VideoFile[LogIndex];
                                    lsList = single.Manual_Time_Video_All;
                                    break;
                            }

                            if (lsDate.State != FileState.RearOnly)
                            {
                                GPSItem previousItem = new GPSItem();
                                foreach (var item in lsList.Where(s => s.RecIndex == lsDate.RecIndex))
                                {
                                    // Unlike the other writers, a failure in one clip is caught
                                    // here, written to the console, and the next clip is
                                    // processed.
                                    try
                                    {
                                        if (_isThreadStop)
                                        {
                                            return ret;
                                        }
                                        FileName = FileName_Get(item);
                                        ret = Get_Start_Time(ref Hour, ref Minute, ref Second, "  " + item.FileName);
                                        if (ret == 0)
                                        {
                                            ret = GpsSensorData_Get(FileName, ref num, ref Hour, ref Minute, ref Second, previousItem);
                                            if (ret == 0)
                                            {
                                                for (int i = 0; i < num; i++)
                                                {
                                                    // The timestamp has the form 20YY-MM-DDTHH:MM:SSZ.
                                                    // The hour is the value GpsSensorData_Get derived
                                                    // from the file name, not the hour stored in the GPS
                                                    // record.
                                                    string strUTCTime = "20" + GPSLG[i].Rmc_Data.Year.ToString("00") + "-" + GPSLG[i].Rmc_Data.Month.ToString("00") + "-"
                                                                       + GPSLG[i].Rmc_Data.Day.ToString("00") + "T" + GPSLG[i].Rmc_Data.Hour.ToString("00") + ":" + GPSLG[i].Rmc_Data.Minute.ToString("00") + ":"
                                                                       + GPSLG[i].Rmc_Data.Second.ToString("00") + "Z";
                                                    if (GPSLG[i].Rmc_Data.Latitude != 0 && GPSLG[i].Rmc_Data.Longitude != 0 && GPSLG[i].Rmc_Data.Latitude <= 90 && GPSLG[i].Rmc_Data.Latitude >= -90 && GPSLG[i].Rmc_Data.Longitude < 180 && GPSLG[i].Rmc_Data.Longitude >= -180)
                                                    {
                                                        double lat = GPSLG[i].Rmc_Data.Latitude;
                                                        double lon = GPSLG[i].Rmc_Data.Longitude;
                                                        // Opens the point element. The elevation, time and
                                                        // closing tag follow as separate buffered lines, so
                                                        // every accepted sample adds exactly four lines.
                                                        string trkptLine = "\t\t<trkpt lat=\"" + lat.ToString("G17", CultureInfo.InvariantCulture) + "\" lon=\"" + lon.ToString("G17", CultureInfo.InvariantCulture) + "\" >";
                                                        trkpt.Add(trkptLine);
                                                        // Numbers are written with the invariant culture,
                                                        // so a comma decimal separator never reaches the file.
                                                        trkptLine = "\t\t\t<ele>" + GPSLG[i].Rmc_Data.Asltitude.ToString(CultureInfo.InvariantCulture) + "</ele>";
                                                        trkpt.Add(trkptLine);
                                                        trkptLine = "\t\t\t<time>" + strUTCTime + "</time>";
                                                        trkpt.Add(trkptLine);
                                                        trkptLine = "\t\t</trkpt>";
                                                        trkpt.Add(trkptLine);

                                                        if (lat_min > GPSLG[i].Rmc_Data.Latitude) lat_min = GPSLG[i].Rmc_Data.Latitude;
                                                        if (lon_min > GPSLG[i].Rmc_Data.Longitude) lon_min = GPSLG[i].Rmc_Data.Longitude;
                                                        if (lat_max < GPSLG[i].Rmc_Data.Latitude) lat_max = GPSLG[i].Rmc_Data.Latitude;
                                                        if (lon_max < GPSLG[i].Rmc_Data.Longitude) lon_max = GPSLG[i].Rmc_Data.Longitude;
                                                    }
                                                }
                                            }
                                        }
                                        progressValue++;
                                        Common.runOnUIThread(() =>
                                        {
                                            int result = (int)((double)progressValue / totalWriteCount * 100);
                                            GPSLogProgressWindow.GPSLogWrite_ProgressSet(result);
                                            progressMsg = result.ToString() + "%, " + progressValue.ToString() + " / " + totalWriteCount.ToString();
                                            GPSLogProgressWindow.GPSLogWrite_ProgressMsgSet(progressMsg);
                                        });
                                    }
                                    catch(Exception ex)
                                    {
                                        Console.WriteLine(ex.Message);
                                    }
                                }
                            }
                        }

                        // The header, metadata and track opening are written only after all clips
                        // have been parsed, so the bounds cover every point in the file.
                        string start_head = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone =""no"" ?>";
                        fileStream.WriteLine(start_head);
                        start_head = @"<gpx version=""1.1"" creator =""Sample Devices Inc"" xmlns =""http://www.topografix.com/GPX/1/1"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd"" >";
                        fileStream.WriteLine(start_head);
                        start_head = @"<metadata>";
                        fileStream.WriteLine(start_head);
                        // Bounds come from the min/max trackers. If no sample passed the filter,
                        // the starting values 10000 and -10000 are written as they are.
                        start_head = @"	<bounds minlat=""" + lat_min.ToString("G17", CultureInfo.InvariantCulture) + @""" minlon=""" + lon_min.ToString("G17", CultureInfo.InvariantCulture) + @""" maxlat=""" + lat_max.ToString("G17", CultureInfo.InvariantCulture) + @""" maxlon=""" + lon_max.ToString("G17", CultureInfo.InvariantCulture) + @""" />";
                        fileStream.WriteLine(start_head);
                        start_head = @"</metadata>";
                        fileStream.WriteLine(start_head);
                        start_head = "<trk>";
                        fileStream.WriteLine(start_head);
                        start_head = "	<name>Moto DR Player</name>";
                        fileStream.WriteLine(start_head);
                        start_head = "	<trkseg>";
                        fileStream.WriteLine(start_head);

                        // Writes every buffered point line, pumping the dispatcher through
                        // DoEvents on every second line.
                        foreach (var s in trkpt)
                        {
                            DoEvents();
                            fileStream.WriteLine(s);
                        }


                        start_head = "	</trkseg>";
                        fileStream.WriteLine(start_head);
                        start_head = @"</trk>";
                        fileStream.WriteLine(start_head);
                        start_head = @"";
                        fileStream.WriteLine(start_head);
                        start_head = @"</gpx>";
                        fileStream.WriteLine(start_head);
                        fileStream.Close();
                    }
                    ret = 0;
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
                ret = 1;
            }

            return ret;
        }

    /// <summary>
    /// Returns the front-camera file path that ListData writes into the ref argument, or an empty
    /// string if it leaves it untouched.
    /// </summary>
    private string FileName_Get(ListData ls)
        {
            string filePath = string.Empty;

            ls.GetFrontFilePath(ref filePath);

            return filePath;
        }

        /// <summary>
        /// Same as FileName_Get, but for the rear-camera path.
        /// </summary>
        private string Rear_FileName_Get(ListData ls)
        {
            string filePath = string.Empty;

            ls.GetRearFilePath(ref filePath);

            return filePath;
        }

        /// <summary>
        /// Parses one clip file. It follows length fields to a block, then to a table at the end of
        /// that block. It reads one 256-byte record per table entry into GPSLG and converts each
        /// position to decimal degrees. Each sample is stamped with a time counted up from the ref
        /// clock, and the samples then pass through FixNoiseGPS. Returns 0 with num set to the
        /// parsed count, or 1 when the file is missing or a check fails.
        /// </summary>
        public int GpsSensorData_Get(string FilePath, ref int num, ref int Hour, ref int Minute, ref int Second, GPSItem previousItem)
        {
            int cl;

            int Result = 1;

            uint width = 0;
            uint height = 0;

            if (File.Exists(FilePath))
            {
                // The file is opened for reading only. The using block closes it on every return
                // path, including the early returns below.
                using (System.IO.FileStream stream = new System.IO.FileStream(FilePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] rBuffer = new byte[1024 * 18];

                    ulong pos = 0;

                    stream.Seek((long)pos, SeekOrigin.Begin);
                    // Read may return fewer bytes than asked. A short file leaves the rest of the
                    // new buffer at zero, which the checks below then see.
                    stream.Read(rBuffer, 0, 1024 * 18);

                    // The bound keeps the next 4-byte read inside the buffer: the offset 0x1C + cl
                    // plus 4 bytes must fit in the buffer's length. With 18432 bytes, cl may be at
                    // most 18400.
                    cl = (int)read32_new(rBuffer, 0x1C);
                    if (cl < 0 || cl > rBuffer.Length - 0x1C - 4)
                    {
                        return (Result);
                    }
                    pos = (ulong)(0x1C + cl);

                    // A second length, added to the position. It is a file offset, so it is not
                    // checked against the buffer, only rejected when its top bit makes it
                    // negative.
                    cl = (int)read32_new(rBuffer, (int)pos);
                    if (cl < 0)
                    {
                        return (Result);
                    }
                    pos += (ulong)cl;

                    // Reads 0x100 bytes of the block reached. The fields used next all sit inside
                    // them.
                    stream.Seek((long)pos, SeekOrigin.Begin);
                    stream.Read(rBuffer, 0, 0x100);

                    cl = (int)read32_new(rBuffer, 0x00);
                    // When the top byte of the word at 0x10 equals 1, the whole parse is skipped
                    // and the result stays 1.
                    if ((read32_new(rBuffer, 0x10) >> 24) != 0x1)
                    {
                        uint cc1 = read32_new(rBuffer, 0x14);
                        uint cc2 = read32_new(rBuffer, 0x18);
                        uint timescale = read32_new(rBuffer, 0x1C);
                        uint duration = read32_new(rBuffer, 0x20);

                        // Both timescale and duration must be nonzero, with duration > timescale,
                        // and the block must be at least 384 bytes. duration / timescale later
                        // caps the sample count. For example, duration = 600 and timescale = 10
                        // allows at most 60 samples.
                        if (timescale > 0 && duration > timescale && cl >= 384)
                        {

                            uint cn = read32_new(rBuffer, 8);
                            // The bound keeps both 4-byte reads at 8 + cn + 90 and 8 + cn + 94
                            // inside the buffer. When it fails, width and height stay 0.
                            if (cn <= (uint)(rBuffer.Length - 8 - 98))
                            {
                                width = read32_new(rBuffer, 8 + (int)cn + 90); // Video Width
                                height = read32_new(rBuffer, 8 + (int)cn + 94); // Video Height
                            }

                            // Moves to the last 384 bytes of the cl-byte block that starts at pos
                            // and reads them into the start of the buffer.
                            pos += (uint)(cl - 384);
                            stream.Seek((long)pos, SeekOrigin.Begin);
                            stream.Read(rBuffer, 0, 384);

                            bool gpsInfoFlag = false;

                            int cx = 0;

                            byte[] gps = { 0x67, 0x70, 0x73 };

                            // Scans byte positions 0 to 367 for the three-byte marker. Without a
                            // match, cx ends at 368, the flag stays false, and the result stays 1.
                            for (cx = 0; cx < 384 - 16; cx++)
                            {
                                DoEvents();
                                byte[] ba = rBuffer.Skip(cx).Take(3).ToArray();
                                if (gps.SequenceEqual(ba))
                                {
                                    gpsInfoFlag = true;
                                    break;
                                }
                            }

                            // Steps past the marker and one more byte. The two 32-bit words that
                            // follow are read next, and the second of them is the sample count.
                            cx += 4;

                            if (gpsInfoFlag == true)
                            {
                                cc1 = read32_new(rBuffer, cx);
                                num = (int)read32_new(rBuffer, cx + 4);

                                // The table of 8-byte entries begins right after these two words.
                                cx += 8;

                                int sampleHour = Hour;
                                int sampleMinute = Minute;
                                int sampleSecond = Second;

                                // Integer division, so a duration of 605 at a timescale of 10
                                // still gives 60.
                                int gpsCount = (int)(duration / timescale);

                                // The count read from the file is clamped in four steps: to duration /
                                // timescale, to no less than 0, to the 128 slots in GPSLG, and to the
                                // 8-byte entries left in the buffer.
                                if (gpsCount + 1 <= num)
                                {
                                    num = gpsCount;
                                }

                                if (num < 0)
                                {
                                    num = 0;
                                }
                                if (num > GPSLG.Length)
                                {
                                    num = GPSLG.Length;
                                }
                                if (num > (rBuffer.Length - cx) / 8)
                                {
                                    num = (rBuffer.Length - cx) / 8;
                                }

                                // Clears the sensor axes of every slot about to be filled, so
                                // values from the previous clip do not remain in them.
                                for (int i = 0; i < num; i++)
                                {
                                    GPSLG[i].Sensor_Data.x = 0;
                                    GPSLG[i].Sensor_Data.y = 0;
                                    GPSLG[i].Sensor_Data.z = 0;
                                }

                                byte[] recordBuffer = new byte[1024];

                                bool[] bGpsDataPairFound = new bool[num];

                                for (int i = 0; i < num; i++)
                                {
                                    DoEvents();
                                    // Each 8-byte entry starts with a big-endian file offset to
                                    // one GPS record. A negative offset ends the loop early, and
                                    // num is cut to the samples parsed so far.
                                    int index = (int)read32_new(rBuffer, cx + (i * 8));
                                    if (index < 0)
                                    {
                                        num = i;
                                        break;
                                    }
                                    // Each record is read fresh from the file at its own offset.
                                    // Only the first 256 bytes of recordBuffer are used.
                                    stream.Seek(index, SeekOrigin.Begin);

                                    stream.Read(recordBuffer, 0, 256);
                                    recordBuffer[11] = 0x0;

                                    byte[] gpsCid = { 0x66, 0x72, 0x65, 0x65, 0x47, 0x50, 0x53 };

                                    // Bytes 4 to 10 of the record are compared with the seven-byte
                                    // marker below.
                                    byte[] bab = recordBuffer.Skip(4).Take(7).ToArray();

                                    // The first record whose marker does not match stops the loop.
                                    // The samples parsed so far are kept, and num is cut to them.
                                    if (!gpsCid.SequenceEqual(bab))
                                    {
                                        num = i;
                                        break;
                                    }

                                    // read32_new reads big-endian, and swap32 reverses the bytes,
                                    // so together they read the field little-endian: bytes 01 00
                                    // 00 00 give 1.
                                    int roll = (int)read32_new(recordBuffer, 0x38);
                                    roll = (int)swap32((uint)roll);

                                    int pitch = (int)read32_new(recordBuffer, 0x3C);
                                    pitch = (int)swap32((uint)pitch);

                                    int yaw = (int)read32_new(recordBuffer, 0x40);
                                    yaw = (int)swap32((uint)yaw);

                                    int gpsLen = (int)read32_new(recordBuffer, 12);
                                    gpsLen = (int)swap32((uint)gpsLen);

                                    // A length field that, plus 12, would reach the end of the
                                    // 256-byte record ends the parse at this sample.
                                    if (gpsLen + 12 >= 256)
                                    {
                                        num = i;
                                        break;
                                    }

                                    // Bytes 68 to 255 of the record are copied into unmanaged
                                    // memory and read as the RMCINFO_struct layout.
                                    byte[] RMC = recordBuffer.Skip(68).Take(188).ToArray();

                                    // This buffer from AllocCoTaskMem is allocated on every
                                    // sample and freed once the struct is read.
                                    IntPtr pnt = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * RMC.Length);
                                    Marshal.Copy(RMC, 0, pnt, RMC.Length);

                                    RMCINFO_struct RmInfo = (RMCINFO_struct)Marshal.PtrToStructure(pnt, typeof(RMCINFO_struct));
                                    Marshal.FreeCoTaskMem(pnt);

                                    GPSLG[i].Rmc_Data.Status = RmInfo.Status;
                                    GPSLG[i].Rmc_Data.Hour = RmInfo.Hour;
                                    GPSLG[i].Rmc_Data.Minute = RmInfo.Minute;
                                    GPSLG[i].Rmc_Data.Second = RmInfo.Second;
                                    GPSLG[i].Rmc_Data.NSInd = RmInfo.NSInd;
                                    GPSLG[i].Rmc_Data.Latitude = RmInfo.Latitude;
                                    GPSLG[i].Rmc_Data.EWInd = RmInfo.EWInd;
                                    GPSLG[i].Rmc_Data.Longitude = RmInfo.Longitude;
                                    GPSLG[i].Rmc_Data.Speed = RmInfo.Speed;
                                    GPSLG[i].Rmc_Data.Angle = RmInfo.Angle;
                                    GPSLG[i].Rmc_Data.Asltitude = RmInfo.Asltitude;
                                    GPSLG[i].Rmc_Data.Year = RmInfo.Year;
                                    GPSLG[i].Rmc_Data.Month = RmInfo.Month;
                                    GPSLG[i].Rmc_Data.Day = RmInfo.Day;
                                    GPSLG[i].Rmc_Data.width = (int)width;
                                    GPSLG[i].Rmc_Data.height = (int)height;

                                    // Converts the stored degrees-and-minutes value to decimal
                                    // degrees. For example, 3730.5 / 100 = 37.305: the whole part
                                    // 37 is kept, and the fraction 0.305 becomes 30.5 minutes,
                                    // giving 37 + 30.5 / 60 ≈ 37.5083. Because the int cast
                                    // truncates toward zero and % keeps the sign, -3730.5 gives
                                    // about -37.5083. NSInd and EWInd are copied but not used
                                    // here.
                                    double GpsLat = GPSLG[i].Rmc_Data.Latitude / 100d;
                                    double GpsLng = GPSLG[i].Rmc_Data.Longitude / 100d;
                                    float truncatedValuel = (int)GpsLat;
                                    float decimalValuel = (float)GpsLat % 1;
                                    double temp1 = truncatedValuel;
                                    temp1 += (decimalValuel * 100d / 60);

                                    float truncatedValuelo = (int)GpsLng;
                                    float decimalValuelo = (float)GpsLng % 1;
                                    double temp2 = truncatedValuelo;
                                    temp2 += (decimalValuelo * 100d / 60);
                                    GPSLG[i].Rmc_Data.Latitude = (float)temp1;
                                    GPSLG[i].Rmc_Data.Longitude = (float)temp2;

                                    GPSLG[i].Sensor_Data.x = roll;
                                    GPSLG[i].Sensor_Data.y = pitch;
                                    GPSLG[i].Sensor_Data.z = yaw;

                                    // The hour comes from the file name, not from the GPS record.
                                    // It is shifted back by nine hours with wrap-around: 10
                                    // becomes 1, 9 becomes 0, and 3 becomes 18. Values 0..8 map
                                    // to 15..23.
                                    if (sampleHour >= 9)
                                    {
                                        GPSLG[i].Rmc_Data.Hour = sampleHour - 9;
                                    }
                                    else
                                    {
                                        GPSLG[i].Rmc_Data.Hour = sampleHour + 15;
                                    }

                                    // Minute and second also come from the file-name clock, which
                                    // advances one second per sample.
                                    GPSLG[i].Rmc_Data.Minute = sampleMinute;
                                    GPSLG[i].Rmc_Data.Second = sampleSecond;

                                    // A zero position after the first sample repeats the previous
                                    // slot's converted position. A zero first sample stays zero,
                                    // and the writers' filter drops it.
                                    if(i > 0 && GPSLG[i].Rmc_Data.Latitude == 0 && GPSLG[i].Rmc_Data.Longitude == 0)
                                    {
                                        GPSLG[i].Rmc_Data.Latitude = GPSLG[i - 1].Rmc_Data.Latitude;
                                        GPSLG[i].Rmc_Data.Longitude = GPSLG[i - 1].Rmc_Data.Longitude;
                                    }

                                    // Two clocks are advanced. The sample clock stamps the samples,
                                    // and the ref clock carries into the caller. Neither wraps the
                                    // hour past 23.
                                    timeUp(ref sampleHour, ref sampleMinute, ref sampleSecond);
                                    timeUp(ref Hour, ref Minute, ref Second);
                                }

                                // Runs over the samples actually parsed. num may have been cut
                                // short by the checks in the loop above.
                                FixNoiseGPS(num, previousItem);
                                Result = 0;
                            }
                        }
                    }

                    stream.Close();
                }
            }
            return (Result);
        }

        /// <summary>
        /// Replaces isolated jumps in GPSLG[0..num-1], working in order, so a corrected sample
        /// becomes the reference for the next one. A later sample that moves 10 km or more from the
        /// one before is confirmed through checkNoise. The first sample is compared with the
        /// previous clip's last sample if there was one; otherwise it is checked by looking ahead.
        /// The last sample is saved into previousItem for the next clip.
        /// </summary>
        void FixNoiseGPS(int num, GPSItem previousItem)
        {
            for (int i = 0; i < num; i++)
            {
                if (i > 0)
                {
                    // 한 점씩 Next 와 비교
                    if (CalculateDistance(GPSLG[i], GPSLG[i - 1].Rmc_Data.Latitude, GPSLG[i - 1].Rmc_Data.Longitude) >= DISTANCE_NOISE)
                    {
                        checkNoise(num, i, GPSLG[i - 1]);
                    }
                }
                else if (previousItem.lat != 0f && previousItem.lon != 0f)
                {
                    DateTime previousDateTime = DateTime.Now;
                    DateTime thisDateTime = DateTime.Now;

                    try
                    {
                        // An hour of 24 or more is clamped to 0 so that the DateTime constructor
                        // accepts it.
                        previousDateTime = new DateTime(1, 1, 1, previousItem.Hour >= 24 ? 0 : previousItem.Hour, previousItem.Minute, previousItem.Second);
                        thisDateTime = new DateTime(1, 1, 1, GPSLG[i].Rmc_Data.Hour >= 24 ? 0 : GPSLG[i].Rmc_Data.Hour, GPSLG[i].Rmc_Data.Minute, GPSLG[i].Rmc_Data.Second);
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }

                    // The first sample takes the previous clip's position when it lies less than
                    // 10 seconds after that clip's last sample (or earlier than it) and is 10 km
                    // or more away.
                    if (previousDateTime.AddSeconds(10) > thisDateTime && CalculateDistance(GPSLG[i], previousItem.lat, previousItem.lon) >= DISTANCE_NOISE)
                    {
                        GPSLG[i].Rmc_Data.Latitude = previousItem.lat;
                        GPSLG[i].Rmc_Data.Longitude = previousItem.lon;
                    }
                }
                else
                {
                    // 첫 번째 파일 같은 경우 데이터가 NUM_OF_SECOND_CHECK 보다 넘어 갔을 시 다음 파일과 matching 시킨다
                    for (int idx = i + 1; idx <= i + NUM_OF_SECOND_CHECK && idx < num; idx++)
                    {
                        if (CalculateDistance(GPSLG[idx], GPSLG[idx - 1].Rmc_Data.Latitude, GPSLG[idx - 1].Rmc_Data.Longitude) >= DISTANCE_NOISE)
                        {
                            checkNoise(num, i, GPSLG[idx]);
                            break;
                        }
                    }
                }

                // Saves the last sample's position and file-name time, which the next clip of the
                // same date entry compares its first sample against.
                if (i == (num - 1))
                {
                    previousItem.lat = GPSLG[i].Rmc_Data.Latitude;
                    previousItem.lon = GPSLG[i].Rmc_Data.Longitude;
                    previousItem.Hour = GPSLG[i].Rmc_Data.Hour;
                    previousItem.Minute = GPSLG[i].Rmc_Data.Minute;
                    previousItem.Second = GPSLG[i].Rmc_Data.Second;
                }
            }
        }

        /// <summary>
        /// Confirms a suspected jump at itemIdx by looking for another jump of 10 km or more among
        /// up to NUM_OF_SECOND_CHECK following pairs. If one is found, the sample at itemIdx takes
        /// applyData's position. For example, itemIdx 5 with num 10 checks pairs ending at 6
        /// through 9. Without a confirming jump the sample is kept.
        /// </summary>
        void checkNoise(int num, int itemIdx, GPSDATA_LOG applyData)
        {
            bool noiseConfirmed = false;
            for (int idx = itemIdx + 1; idx <= itemIdx + NUM_OF_SECOND_CHECK && idx < num; idx++)
            {
                if (CalculateDistance(GPSLG[idx], GPSLG[idx - 1].Rmc_Data.Latitude, GPSLG[idx - 1].Rmc_Data.Longitude) >= DISTANCE_NOISE)
                {
                    noiseConfirmed = true;
                    break;
                }
            }

            if (noiseConfirmed)
            {
                // applyData refers to a live GPSLG slot, so its current values are read, including
                // any earlier correction.
                GPSLG[itemIdx].Rmc_Data.Latitude = applyData.Rmc_Data.Latitude;
                GPSLG[itemIdx].Rmc_Data.Longitude = applyData.Rmc_Data.Longitude;
            }
        }


        /// <summary>
        /// Flat-earth distance in kilometres using an equatorial radius of 6378.137 km. The
        /// latitude difference is used directly, and the longitude difference is scaled by the
        /// cosine of the current latitude. For example, 0.1° of latitude is about 11.13 km, above
        /// DISTANCE_NOISE, while 0.1° of longitude at 60° latitude is about 5.57 km.
        /// </summary>
        double CalculateDistance(GPSDATA_LOG logNow, float previousLat, float previousLong)
        {
            double dLat, dLon;
            double latDif;
            double longDif;

            double earthRadiusKm = 6378.137;
            dLat = (logNow.Rmc_Data.Latitude - previousLat) / 180.0 * Math.PI;
            dLon = (logNow.Rmc_Data.Longitude - previousLong) / 180.0 * Math.PI;

            latDif = earthRadiusKm * dLat;
            longDif = Math.Cos(logNow.Rmc_Data.Latitude / 180.0 * Math.PI) * earthRadiusKm * dLon;

            return Math.Sqrt(Math.Pow(latDif, 2) + Math.Pow(longDif, 2));
        }

        /// <summary>
        /// Reads four bytes as a big-endian unsigned value: 00 00 01 00 gives 256. The caller must
        /// leave index + 3 inside the buffer, or the indexer throws.
        /// </summary>
        private UInt32 read32_new(Byte[] Buffer, int index)
        {
            return (UInt32)(Buffer[index] << 24 |
                                Buffer[index + 1] << 16 |
                                Buffer[index + 2] << 8 |
                                Buffer[index + 3]
                            );
        }

        /// <summary>
        /// Reverses the byte order: 0x12345678 becomes 0x78563412.
        /// </summary>
        private UInt32 swap32(UInt32 value)
        {

            return (UInt32)(value << 24 | (value & 0xFF00) << 8 |
                                (value & 0xFF0000) >> 8 | value >> 24
                            );
        }

/// <summary>
/// Adds one second with carry into the minute and hour, so 10:59:59 becomes 11:00:00. Each carry
/// subtracts 60 only once, so the inputs are expected to be below 60.
/// </summary>
public void timeUp(ref int Hour, ref int Minute, ref int Second)
        {
            Second = Second + 1;

            if (Second >= 60)
            {
                Second = Second - 60;
                Minute = Minute + 1;
            }

            if (Minute >= 60)
            {
                Minute = Minute - 60;
                Hour = Hour + 1;
            }
        }

        /// <summary>
        /// Takes six characters at positions 25 to 30 of the name as hour, minute and second. A
        /// name that is too short or holds non-numeric characters there makes the catch return 1.
        /// The ref values assigned before the failing parse keep their new values.
        /// </summary>
        public int Get_Start_Time(ref int Hour, ref int Minute, ref int Second, string FileName)
        {
            int Result = 1;

            try
            {
                string fileKey = Path.GetFileName(FileName);

                string strHour = fileKey.Substring(25, 2);
                string strMinute = fileKey.Substring(27, 2);
                string strSecond = fileKey.Substring(29, 2);

                Hour = Int32.Parse(strHour);
                Minute = Int32.Parse(strMinute);
                Second = Int32.Parse(strSecond);

                Result = 0;
            }
            catch (Exception e)
            {

            }
            return Result;
        }

        /// <summary>
        /// Hides the window the same way Closing does, but without going through a close.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            this.Visibility = Visibility.Hidden;
            RemoveCombo();
        }

        /// <summary>
        /// Detaches the selection handlers before clearing the parents, so that removing the combo
        /// boxes triggers no selection logic. The flag guards the same span, and the execute button
        /// is turned off because no selection exists any more.
        /// </summary>
        void RemoveCombo()
        {
            m_is_data_source_changed = true;
            if (Start_File != null)
            {
                Start_File.SelectionChanged -= Start_File_SelectionChanged;
                End_File.SelectionChanged -= End_File_SelectionChanged;
                Start_File_Parent.Children.Clear();
                End_File_Parent.Children.Clear();
                Start_File = null;
                End_File = null;
            }
            m_is_data_source_changed = false;

            ButtonExecute.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds the pickers only when NextActivate is set, so ordinary re-activation, such as
        /// returning from the progress window, keeps the current selection.
        /// </summary>
        private void MetroWindow_Activated(object sender, EventArgs e)
        {
            if (NextActivate)
            {
                RemoveCombo();

                Start_File = new System.Windows.Controls.ComboBox();
                Start_File.SetResourceReference(FrameworkElement.StyleProperty, "ComboBoxStyleFENLEVEL");
                Start_File.IsReadOnly = true;
                Start_File.SelectionChanged += Start_File_SelectionChanged;
                Start_File_Parent.Children.Add(Start_File);

                End_File = new System.Windows.Controls.ComboBox();
                End_File.SetResourceReference(FrameworkElement.StyleProperty, "ComboBoxStyleFENLEVEL");
                End_File.IsReadOnly = true;
                End_File.SelectionChanged += End_File_SelectionChanged;
                End_File_Parent.Children.Add(End_File);

                SingletonClass Local_SingletonClass = SingletonClass.GetInstance();

                System.Console.WriteLine("MetroWindow_Activated");
                NextActivate = false;
                StartList.Clear();
                EndList.Clear();
                m_data_list.Clear();
                TotalLoopCount = 0;

                int LogIndex = 0;
                ObservableCollection<ListData> logDate = null;

                // Picks the date collection of the category in EDRListSelect, the same one the
                // writers index with BaseIndex.
                switch (this.EDRListSelect)
                {
                    case VideoType.Always:
                        logDate = Local_SingletonClass.Always_Date_VideoFile;
                        break;

                    case VideoType.Impact:
                        logDate = Local_SingletonClass.Impact_Date_VideoFile;
                        break;

                    case VideoType.Manual:
                        logDate = Local_SingletonClass.Manual_Date_VideoFile;
                        break;
                }

                // BaseIndex is the running position in the date collection, which is what the
                // writers use to index it.
                foreach (var item in logDate)
                {
                    LogSelectList ls = new LogSelectList();
                    ls.text = item.text;
                    ls.BaseIndex = LogIndex++;
                    ls.DateTick = item.DateTick;

                    m_data_list.Add(ls);
                }

                // Both lists receive the same objects, so an entry found in EndList can be looked
                // up in m_data_list and StartList by reference.
                StartList.AddRange(m_data_list);
                EndList.AddRange(m_data_list);

                // Assigning ItemsSource and clearing the selection while the flag is set keeps
                // both handlers from running.
                m_is_data_source_changed = true;
                Start_File.ItemsSource = StartList;
                Start_File.SelectedIndex = -1;

                End_File.ItemsSource = EndList;
                End_File.SelectedIndex = -1;

                StartIndex = -1;
                EndIndex = -1;
                m_is_data_source_changed = false;
                m_start_at = 0;
                // Until the user picks, the range covers the whole list.
                m_end_at = StartList.Count - 1;
                ButtonExecute.IsEnabled = false;
            }
        }
        /// <summary>
        /// On a user change of the start, it rebuilds EndList from the new start and keeps the
        /// earlier end entry selected if it is still in range, otherwise it selects the first
        /// entry. For example, with five entries, end at entry 3 and a new start at entry 2,
        /// EndList becomes entries 2 to 4 and the end moves to index 1.
        /// </summary>
        private void Start_File_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (m_is_data_source_changed == false && StartIndex != cb.SelectedIndex && cb.SelectedIndex != -1)
            {
                // 시작 파일 변경
                StartIndex = cb.SelectedIndex;
                // StartList holds every entry in order, so this position normally equals
                // StartIndex.
                m_start_at = m_data_list.IndexOf(StartList[StartIndex]);
                LogSelectList ls = null;
                if (EndIndex == -1)
                {
                    m_end_at = m_start_at;
                }
                else
                {
                    ls = EndList[EndIndex];
                }
                m_is_data_source_changed = true;
                UpdateRange();
                End_File.SelectedIndex = -1;
                var renewed_idx = EndList.IndexOf(ls);
                // An end before the new start is no longer in EndList, so IndexOf gives -1 and the
                // selection falls back to index 0, which is the start entry itself.
                EndIndex = (ls == null || renewed_idx == -1) ? 0 : renewed_idx;
                End_File.SelectedIndex = EndIndex;
                m_is_data_source_changed = false;
                ButtonExecute.IsEnabled = true;
            }
        }

        /// <summary>
        /// On a user change of the end, it records the end. If no start was chosen yet, the start
        /// becomes the same entry and EndList is trimmed to begin there. The execute button is then
        /// enabled.
        /// </summary>
        private void End_File_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (m_is_data_source_changed == false && EndIndex != cb.SelectedIndex && cb.SelectedIndex != -1)
            {
                // 마지막 파일 변경
                EndIndex = cb.SelectedIndex;
                m_end_at = m_data_list.IndexOf(EndList[EndIndex]);
                LogSelectList ls = null;
                if (StartIndex == -1)
                {
                    m_start_at = m_end_at;
                }
                else
                {
                    ls = EndList[EndIndex];
                }
                m_is_data_source_changed = true;
                UpdateRange();
                cb.SelectedIndex = -1;
                // When a start exists, m_start_at did not change, so the rebuilt EndList still
                // contains the chosen entry and IndexOf finds it again. Without a start, the
                // trimmed list begins at the chosen entry, which is index 0.
                EndIndex = ls == null ? 0 : EndList.IndexOf(ls);
                cb.SelectedIndex = EndIndex;

                Start_File.SelectedIndex = -1;
                // m_end_at is a position in m_data_list, which matches the StartList index because
                // StartList holds the same entries in the same order.
                StartIndex = StartIndex == -1 ? m_end_at : StartIndex;
                Start_File.SelectedIndex = StartIndex;
                
                m_is_data_source_changed = false;
                ButtonExecute.IsEnabled = true;
            }
        }

        /// <summary>
        /// List&lt;T&gt; raises no change notifications, so ItemsSource is set to null and back to
        /// make the combo box read the rebuilt contents.
        /// </summary>
        void UpdateRange()
        {
            EndList.Clear();
            End_File.ItemsSource = null;
            EndList.AddRange(m_data_list.Skip(m_start_at).ToArray());
            End_File.ItemsSource = EndList;
        }

        /// <summary>
        /// Lets pending dispatcher work run on every second call. It queues a Background-priority
        /// callback that ends a nested frame, then pushes that frame. Everything queued at higher
        /// priority runs first. It uses the dispatcher of whichever thread calls it.
        /// </summary>
        private void DoEvents()
        {
            TotalLoopCount++;
            if (TotalLoopCount % 2 != 0)
            {
                return;
            }

            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperationCallback callback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ending the frame makes Dispatcher.PushFrame in DoEvents return.
        /// </summary>
        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;

            return null;
        }

        /// <summary>
        /// The close command is always available.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// CloseWindow raises Closing, where the close is cancelled and the window is only hidden.
        /// </summary>
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.CloseWindow(this);
        }
    }
}
