/*
 * Plots three-axis acceleration from the shared sensor store as three OxyPlot series over a time
 * window around a playback index. Sensor_Graph_Display finds the first available sample at or
 * after that index and walks over available samples backward and forward to set the window and the
 * X labels. It then logs that sample's position and speed to a shared trace and refills the bound
 * collections and the X limits. The window width comes from the control's width or the overlay,
 * and the up and down buttons step the G scale; each of these redraws from OldIndex while
 * Data_Ready is set. Reset or Loaded must run OxyModel.Init before anything is drawn, and
 * Graph_Ready records that it has run.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Moto_DR_Player
{
    /// <summary>
    /// SensorViewerUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SensorViewerUserControl : UserControl
    {
        /// <summary>
        /// Vertical scale steps that the up and down buttons walk in the order R30, R60, R90, R180.
        /// The labels drawn for them are ±3G, ±6G, ±9G and ±18G, with major steps of 1, 2, 3 and 6.
        /// Each click moves one level, and the buttons do nothing past either end.
        /// </summary>
        public enum SensorRange
        {
            R30 = 0,
            R60 = 1,
            R90 = 2,
            R180 = 3,
        }

        /// <summary>
        /// Width of the plotted time window in seconds. UserControl_SizeChanged picks it from the
        /// control's width, and the overlay forces Sec130. Each width also fixes how many X label
        /// slots Sensor_Graph_Display clears, from 4 for Sec30 up to 14 for Sec130, and how many
        /// samples it takes on either side of the current one.
        /// </summary>
        public enum SensorWidth
        {
            Sec30 = 0,
            Sec50 = 1,
            Sec70 = 2,
            Sec90 = 3,
            Sec110 = 4,
            Sec130 = 5,
        }

        /// <summary>
        /// Bound as the ItemsSource of the three series only after Sensor_Graph_Display finds the
        /// current sample. Each redraw clears and refills all three with one point per available
        /// sample in the window, in the same order, so they stay index-aligned.
        /// </summary>
        public ObservableCollection<SensorBindData> SamplesX { get; private set; }
        public ObservableCollection<SensorBindData> SamplesY { get; private set; }
        public ObservableCollection<SensorBindData> SamplesZ { get; private set; }
        /// <summary>
        /// Set once OxyModel.Init has run, from Reset or from Loaded. Size changes are ignored
        /// until then, and Loaded skips its own Init when Reset has already set this.
        /// </summary>
        public bool Graph_Ready;
        public SensorWidth SensorFormat;
        public SensorRange SensorXRange;
        /// <summary>
        /// Init ties the model to the XAML plot, axes and series; every label, range and axis
        /// change in this control goes through it.
        /// </summary>
        public OxyPlot_Model OxyModel { get; } = new OxyPlot_Model();
        /// <summary>
        /// Shared sensor store. Its Dataavailable, GPS and FileIndex members are all read with the
        /// same index.
        /// </summary>
        private GPS_SENSOR_DATA m_GPS_SENSOR_DATA;
        /// <summary>
        /// Last index passed to Sensor_Graph_Display; the resize, overlay and scale handlers redraw
        /// from it. When it is passed by ref, the search for the current sample also writes the
        /// found index back into it.
        /// </summary>
        public int OldIndex;
        public event EventHandler EDR_Sensor_Close;
        /// <summary>
        /// True after any call to Sensor_Graph_Display and false after Graph_Data_NotReady. While
        /// it is false, resize, overlay and scale changes only call OxyModel.max_change instead of
        /// redrawing data.
        /// </summary>
        public bool Data_Ready;
        /// <summary>
        /// Tracks whether the pointer is over the control; only the mouse enter and leave handlers
        /// below write it.
        /// </summary>
        public bool MouseEnterFlg;
        /// <summary>
        /// Registered as "screenDPI" with a default of 96.0 and read through EDRscreenDPI. Its
        /// value is copied into OxyModel.dpix only when Reset or Loaded runs, so a later change
        /// reaches the model at the next of those calls.
        /// </summary>
        public static readonly DependencyProperty screenDPIProperty =
                           DependencyProperty.Register(
                               "screenDPI", typeof(Double), typeof(SensorViewerUserControl),
                                new PropertyMetadata(96.0, OnscreenDPIChanged));
        public void FullScreen(bool full)
        {

        }

        /// <summary>
        /// Sets the defaults (30 s window, R30 scale, all three flags false) and the empty
        /// collections. The graph itself is set up later, in Reset or Loaded. DataContext = this
        /// lets the XAML bind to public properties such as OxyModel.
        /// </summary>
        public SensorViewerUserControl()
        {
            Graph_Ready = false;
            Data_Ready = false;
            MouseEnterFlg = false;
            InitializeComponent();
            m_GPS_SENSOR_DATA = GPS_SENSOR_DATA.GetInstance();
            SensorFormat = SensorWidth.Sec30;
            SensorXRange = SensorRange.R30;
            SamplesX = new ObservableCollection<SensorBindData>();
            SamplesY = new ObservableCollection<SensorBindData>();
            SamplesZ = new ObservableCollection<SensorBindData>();
            // Set datacontext
            DataContext = this;
        }

        /// <summary>
        /// Returns the graph to its start state: ±3G labels, R30 scale, a fresh OxyModel.Init,
        /// detached series and zeroed readouts. Y limits are not set here, and Data_Ready is left
        /// as it is, so a resize after Reset still redraws from OldIndex.
        /// </summary>
        public void Reset()
        {
            OxyModel.dpix = EDRscreenDPI;

            // Nine Y label slots, 0 to 8, with slot 4 as 0G and blank end slots; the down button
            // sets these same labels when it returns to R30.
            OxyModel.AxisY_Set(4, 1);
            OxyModel.Y.MajorStep = 1;
            OxyModel.AxisY_Clear(9);
            OxyModel.AxisY_Add(0, " ");
            OxyModel.AxisY_Add(1, " -3.0G");
            OxyModel.AxisY_Add(2, " -2.0G");
            OxyModel.AxisY_Add(3, " -1.0G");
            OxyModel.AxisY_Add(4, "0G");
            OxyModel.AxisY_Add(5, "  1.0G");
            OxyModel.AxisY_Add(6, "  2.0G");
            OxyModel.AxisY_Add(7, "  3.0G");
            OxyModel.AxisY_Add(8, "  ");
            SensorXRange = SensorRange.R30;
            OxyModel.Init(plot, x, y, seriesX, seriesY, seriesZ);
            // The series stay detached until Sensor_Graph_Display rebinds them to the filled
            // collections.
            seriesX.ItemsSource = null;
            seriesY.ItemsSource = null;
            seriesZ.ItemsSource = null;
            Graph_Ready = true;
            xLabel.Content = "X:0.00";
            yLabel.Content = "Y:0.00";
            zLabel.Content = "Z:0.00";
        }
        /// <summary>
        /// Init runs here only if Reset has not already run it; in both cases the DPI is copied
        /// into the model first.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OxyModel.dpix = EDRscreenDPI;
            if (!Graph_Ready)
            {
                OxyModel.Init(plot, x, y, seriesX, seriesY, seriesZ);
                seriesX.ItemsSource = null;
                seriesY.ItemsSource = null;
                seriesZ.ItemsSource = null;
                Graph_Ready = true;
            }
        }


        /// <summary>
        /// Normal gives a near-black border and Source a green one; any other value falls through
        /// to orange.
        /// </summary>
        public void BorderColor(EDR_BorderColor select)
        {
            // make a new "BrushConverter"
            var bc = new BrushConverter();
            switch (select) 
            {
                case EDR_BorderColor.Normal:
                    MainBorder.BorderBrush = (Brush)bc.ConvertFromString("#FF141414");
                    break;
                case EDR_BorderColor.Source:
                    MainBorder.BorderBrush = (Brush)bc.ConvertFromString("#FF00FF33");                    
                    break;
                default:
                    MainBorder.BorderBrush = (Brush)bc.ConvertFromString("#FFFF9900");                    
                    break;
            }
        }
        public double EDRscreenDPI
        {
            get { return (double)GetValue(screenDPIProperty); }
            set { SetValue(screenDPIProperty, value); }
        }


        private static void OnscreenDPIChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke, so it can be called from another thread and returns only
        /// after the UI has changed. On collapses grid row 0 to zero height, drops the border and
        /// forces the 130 s window. Off restores the row and the border but leaves SensorFormat at
        /// Sec130 until the next size change picks a width.
        /// </summary>
        public void Sensor_Overlay(bool ON)
        {
            
            this.Dispatcher.Invoke(() =>
            {
                if (ON)
                {
                    Sensor_Grid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Star);
                    MainBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                    SensorFormat = SensorWidth.Sec130;
                    if (Data_Ready)
                    {
                        // A copy is passed so that the search cannot move OldIndex;
                        // Sensor_Graph_Display still stores the copy's starting value in OldIndex.
                        int old = OldIndex;
                        Sensor_Graph_Display(ref old);
                    }
                    else
                    {
                        // Without data, only the model's limits for the 130 s width are updated.
                        OxyModel.max_change(130, SensorFormat, Data_Ready);
                    }
                }
                else
                {
                    Sensor_Grid.RowDefinitions[0].Height = new GridLength(0.05, GridUnitType.Star);
                    MainBorder.BorderThickness = new Thickness(3, 3, 3, 3);
                }
                
            });
        }
        /// <summary>
        /// After this call, resize, overlay and scale changes stop redrawing data until
        /// Sensor_Graph_Display runs again.
        /// </summary>
        public void Graph_Data_NotReady()
        {
            Data_Ready = false;
        }

        /// <summary>
        /// For a width of W seconds, the window takes W/2 available samples on each side of the
        /// current one, W+1 points in all, timed from 5 s to W+5 s. Example for Sec30: slot 2
        /// labels the current sample, 15 samples back (slot 1 labelled at the 10th) and 15 forward
        /// (slot 3 at the 10th) give 31 points from 5 to 35 s. A GPSLOG for the current sample is
        /// then appended, and the plot is refilled only if that sample was found.
        /// </summary>
        public void Sensor_Graph_Display(ref int NowIndex)
        {
            int start_index = 0;
            int end_index = 0;
            int AdjustNowIndex = NowIndex;
            int sc=0, mn=0, hr=0;
            int endSc=0, endMn=0, endHr=0;
            // Saved before the search moves NowIndex, so this holds the requested index, which
            // need not be an available sample.
            OldIndex = NowIndex;
            Data_Ready = true;
            bool found;
            
            // In every case, slot 0 is "00:00:00", the slot count is (W+10)/10, and the current
            // sample goes in the middle slot. The backward search labels slots below the middle
            // and the forward search labels slots above it; for Sec130 that is 14 slots with the
            // current sample in slot 7.
            switch (SensorFormat)
            {
                case SensorWidth.Sec30:
                    Index2Time(5, ref hr, ref mn, ref sc);
                    Index2Time(35, ref endHr, ref endMn, ref endSc);
                    OxyModel.AxisX_Clear(4);
                    OxyModel.AxisX_Add(0, "00:00:00");

                    // With count 0 this only locates the current sample, labels it and ends the
                    // window there. The window edges are searched only if that sample is found.
                    found = Axis_up_Search(0, ref NowIndex, 2, ref end_index);
                    if (found)
                    {
                        // Only the backward labels and start_index come from here. If fewer than
                        // count+5 available samples precede NowIndex, start_index stays 0 and the
                        // plot starts at the first index.
                        Axis_Down_Search(10, NowIndex, 1, ref start_index);
                        // end_index becomes the (count+5)th available sample after NowIndex, or
                        // the last available one below 87000 when fewer follow.
                        Axis_up_Search(10, ref NowIndex, 3, ref end_index);
                    }
                    break;
                case SensorWidth.Sec50:
                    Index2Time(5, ref hr, ref mn, ref sc);
                    Index2Time(55, ref endHr, ref endMn, ref endSc);
                    OxyModel.AxisX_Clear(6);
                    OxyModel.AxisX_Add(0, "00:00:00");
                    found = Axis_up_Search(0, ref NowIndex, 3, ref end_index);
                    if (found)
                    {
                        Axis_Down_Search(20, NowIndex, 2, ref start_index);
                        Axis_up_Search(20, ref NowIndex, 4, ref end_index);
                    }
                    break;
                case SensorWidth.Sec70:
                    Index2Time(5, ref hr, ref mn, ref sc);
                    Index2Time(75, ref endHr, ref endMn, ref endSc);
                    OxyModel.AxisX_Clear(8);
                    OxyModel.AxisX_Add(0, "00:00:00");
                    found = Axis_up_Search(0, ref NowIndex, 4, ref end_index);
                    if (found)
                    {
                        Axis_Down_Search(30, NowIndex, 3, ref start_index);
                        Axis_up_Search(30, ref NowIndex, 5, ref end_index);
                    }
                    break;
                case SensorWidth.Sec90:
                    Index2Time(5, ref hr, ref mn, ref sc);
                    Index2Time(95, ref endHr, ref endMn, ref endSc);
                    OxyModel.AxisX_Clear(10);
                    OxyModel.AxisX_Add(0, "00:00:00");
                    found = Axis_up_Search(0, ref NowIndex, 5, ref end_index);
                    if (found)
                    {
                        Axis_Down_Search(40, NowIndex, 4, ref start_index);
                        Axis_up_Search(40, ref NowIndex, 6, ref end_index);
                    }
                    break;
                case SensorWidth.Sec110:
                    Index2Time(5, ref hr, ref mn, ref sc);
                    Index2Time(115, ref endHr, ref endMn, ref endSc);
                    OxyModel.AxisX_Clear(12);
                    OxyModel.AxisX_Add(0, "00:00:00");
                    found = Axis_up_Search(0, ref NowIndex, 6, ref end_index);
                    if (found)
                    {
                        Axis_Down_Search(50, NowIndex, 5, ref start_index);
                        Axis_up_Search(50, ref NowIndex, 7, ref end_index);
                    }
                    break;
                default://130s
                    Index2Time(5, ref hr, ref mn, ref sc);
                    Index2Time(135, ref endHr, ref endMn, ref endSc);
                    OxyModel.AxisX_Clear(14);
                    OxyModel.AxisX_Add(0, "00:00:00");
                    found = Axis_up_Search(0, ref NowIndex, 7, ref end_index);
                    if (found)
                    {
                        Axis_Down_Search(60, NowIndex, 6, ref start_index);
                        Axis_up_Search(60, ref NowIndex, 8, ref end_index);
                    }
                    break;
            }
            // Built and appended on every call, including redraws from resize, overlay and scale
            // changes, and also when no sample was found, in which case NowIndex is unchanged.
            GPSLOG _GPSTRACE;
            _GPSTRACE = new GPSLOG();
            _GPSTRACE.Available = true;
            _GPSTRACE.StampTime = System.DateTime.Now;
            _GPSTRACE.sensorTime = System.Text.Encoding.ASCII.GetBytes(m_GPS_SENSOR_DATA.GPS[NowIndex].AxisX);
            // Raw sensor counts divided by 128 give G: a raw 256 gives 2.0 and a raw -64 gives
            // -0.5.
            double x_val =m_GPS_SENSOR_DATA.GPS[NowIndex].Sensor_Data.x / 128.0;
            MaxCheck(ref x_val);
            _GPSTRACE.x = x_val;
            x_val = m_GPS_SENSOR_DATA.GPS[NowIndex].Sensor_Data.y / 128.0;
            MaxCheck(ref x_val);
            _GPSTRACE.y = x_val;
            x_val = m_GPS_SENSOR_DATA.GPS[NowIndex].Sensor_Data.z / 128.0;
            MaxCheck(ref x_val);
            _GPSTRACE.z = x_val;
            // The position fields hold NMEA degrees and minutes, ddmm.mmmm. For 3512.3456, /100
            // gives 35.123456 and truncation leaves 35. The fraction .123456 is the minutes over
            // 100, so *100/60 turns 12.3456 minutes into 0.20576 degrees, giving 35.20576.
            // Truncate and % both keep the sign, so a negative value maps to -35.20576. The
            // fraction is taken after a cast to Single, so only float precision remains.
            float val1 = m_GPS_SENSOR_DATA.GPS[NowIndex].Rmc_Data.Latitude;
            float val2 = m_GPS_SENSOR_DATA.GPS[NowIndex].Rmc_Data.Longitude;
            double p;
            double val1f = val1 / 100.0;//35.123456
            float val1integer = (Single)Math.Truncate(val1f);//35.00   34->integer
            p = ((Single)val1f) % 1;
            p = (p * 100 / 60);
            float ans1 = (Single)(val1integer + p);

            //Longitude
            double val2f = val2 / 100.0;
            val1integer = (Single)Math.Truncate(val2f);
            p = ((Single)val2f) % 1;
            p = (p * 100 / 60);

            float ans2 = (Single)(val1integer + p);

            _GPSTRACE.Latitude = ans1;
            _GPSTRACE.Longitude = ans2;
            // The recorded speed, in knots, is converted to km/h before it is logged.
            _GPSTRACE.speed = m_GPS_SENSOR_DATA.GPS[NowIndex].Rmc_Data.Speed * 1.852;

            // Appended to the shared trace that SingletonClass holds.
            SingletonClass.GetInstance().GPSTrace.Add(_GPSTRACE);


            // 0:00:05 and W+5 s come from the Index2Time calls above; they become the fixed X
            // limits.
            var startTime = new TimeSpan(hr, mn, sc);

            TimeSpan endTime = new TimeSpan(endHr, endMn, endSc);
            // A ref parameter cannot be captured in a lambda, so the index the search moved to is
            // copied into a local first.
            AdjustNowIndex = NowIndex;
            if (found)
            {
                // Readouts, series and X limits are updated only when the current sample was
                // found; otherwise the plot keeps its previous content.
                Common.runOnUIThread(new Action(() =>
                {
                    // Readouts show the current sample in G to two decimals; for example, a raw x
                    // of 160 shows "X:1.25".
                    var max_sensor_val = (m_GPS_SENSOR_DATA.GPS[AdjustNowIndex].Sensor_Data.x / 128.0);
                    MaxCheck(ref max_sensor_val);
                    xLabel.Content = "X:" + max_sensor_val.ToString("F2");

                    max_sensor_val = (m_GPS_SENSOR_DATA.GPS[AdjustNowIndex].Sensor_Data.y / 128.0);
                    yLabel.Content = "Y:" + max_sensor_val.ToString("F2");

                    max_sensor_val = (m_GPS_SENSOR_DATA.GPS[AdjustNowIndex].Sensor_Data.z / 128.0);
                    zLabel.Content = "Z:" + max_sensor_val.ToString("F2");
                    SamplesX.Clear();
                    SamplesY.Clear();
                    SamplesZ.Clear();
                    // end_index is inclusive. An index whose Dataavailable is false adds no point
                    // and does not advance the clock. Each point's time is therefore its count
                    // within the window, starting at 0:00:05, not a recorded timestamp.
                    for (int index = start_index; index < end_index + 1; index++)
                    {
                        if (m_GPS_SENSOR_DATA.Dataavailable[index] == true)
                        {
                            var val = m_GPS_SENSOR_DATA.GPS[index].Sensor_Data.x / 128.0;
                            MaxCheck(ref val);
                            SamplesX.Add(new SensorBindData { Time = new TimeSpan(hr, mn, sc), Value = val, Tag = "x" });
                            val = m_GPS_SENSOR_DATA.GPS[index].Sensor_Data.y / 128.0;
                            MaxCheck(ref val);
                            SamplesY.Add(new SensorBindData { Time = new TimeSpan(hr, mn, sc), Value = val, Tag = "y" });
                            val = m_GPS_SENSOR_DATA.GPS[index].Sensor_Data.z / 128.0;
                            MaxCheck(ref val);
                            SamplesZ.Add(new SensorBindData { Time = new TimeSpan(hr, mn, sc), Value = val, Tag = "z" });
                            timeUp(ref hr, ref mn, ref sc);
                        }
                    }
                    // Major ticks fall every 10 s. Setting AbsoluteMinimum and AbsoluteMaximum to
                    // the same bounds keeps OxyPlot from panning or zooming outside the window.
                    OxyModel.X.MajorStep = 10;
                    OxyModel.X.Minimum = startTime.TotalSeconds;
                    OxyModel.X.AbsoluteMinimum = startTime.TotalSeconds;
                    OxyModel.X.Maximum = endTime.TotalSeconds;
                    OxyModel.X.AbsoluteMaximum = endTime.TotalSeconds;
                    // Rebinding after the refill makes the series read the new contents.
                    seriesX.ItemsSource = SamplesX;
                    seriesY.ItemsSource = SamplesY;
                    seriesZ.ItemsSource = SamplesZ;
                    Graph_Ready = true;
                }));
            }
        }

        /// <summary>
        /// Walks backward from index-1 and counts only available samples. Every 10th one gets its
        /// AxisX text in slot AxisIndex, then in the slot below, and the (count+5)th becomes
        /// start_index. For Sec130 (count 60, AxisIndex 6), the samples 10 to 60 back fill slots 6
        /// down to 1, and the 65th back is the start. The loop stops before index 0, and
        /// start_index is unchanged when the count is not reached.
        /// </summary>
        private void Axis_Down_Search(int count,int index,int AxisIndex,ref int start_index)
        {
            int sensor_count = 0;
            int Axis_Index = AxisIndex;
            for (var i = index - 1; i != 0; i--)
            {
                if (m_GPS_SENSOR_DATA.Dataavailable[i] == true)
                {
                    sensor_count++;
                    if (sensor_count % 10 == 0 && sensor_count != 0)//for 10s
                    {
                        OxyModel.AxisX_Add(Axis_Index, m_GPS_SENSOR_DATA.GPS[i].AxisX);
                        Axis_Index--;
                    }
                    if ((count + 5) == sensor_count)
                    {
                        start_index = i;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// With count 0, finds the first available sample at or after NewIndex and moves NewIndex
        /// and end_index there. Otherwise it counts forward from NewIndex + 1, labels every 10th
        /// sample in rising slots, and sets end_index at the (count+5)th sample, or at the last
        /// available one when fewer follow. The search stops at 87000, and false means nothing was
        /// found before that bound.
        /// </summary>
        public bool Axis_up_Search(int count,ref int NewIndex,int AxisIndex, ref int end_index)
        {
            bool ans = false;
            if (count==0)
            {
                for (var i = NewIndex; i < 87000; i++)
                {
                    if (m_GPS_SENSOR_DATA.Dataavailable[i] == true)
                    {
                        NewIndex = i;
                        end_index = i;
                        OxyModel.AxisX_Add(AxisIndex, m_GPS_SENSOR_DATA.GPS[i].AxisX);
                        ans = true;
                        break;
                    }
                }
            }
            else
            {
                int sensor_count = 0;
                int Axis_Index = AxisIndex;
                // Example for Sec30 (count 10, AxisIndex 3): the 10th available sample after
                // NewIndex is labelled in slot 3, and the 15th becomes end_index with a true
                // result. For Sec130 (count 60, AxisIndex 8), labels go into slots 8 to 13 and the
                // 65th sample ends the window. NewIndex is not changed in this branch.
                for (var i = NewIndex+1; i < 87000; i++)
                {
                    if (m_GPS_SENSOR_DATA.Dataavailable[i] == true)
                    {
                        sensor_count++;
                        end_index = i;
                        if (sensor_count % 10 == 0 && sensor_count != 0)//for 10s
                        {
                            OxyModel.AxisX_Add(Axis_Index, m_GPS_SENSOR_DATA.GPS[i].AxisX);
                            Axis_Index++;
                        }
                        if ((count + 5) == sensor_count)
                        {
                            ans = true;
                            break;
                        }
                    }
                }
            }
            return ans;
        }
        public void MaxCheck(ref double value)
        {
        }
        /// <summary>
        /// Adds one second with carry: 0:00:59 becomes 0:01:00 and 0:59:59 becomes 1:00:00. Hours
        /// are not wrapped.
        /// </summary>
        public void timeUp(ref int Hour, ref int Minute, ref int Second)
        {
            Second = Second + 1;
            if (Second >= 60)
            {
                Second = 0;
                Minute = Minute + 1;
            }

            if (Minute >= 60)
            {
                Minute = 0;
                Hour = Hour + 1;
            }
        }
        /// <summary>
        /// Nudges NowIndex around recording gaps and file changes using Dataavailable and
        /// FileIndex; MaxIndex bounds the forward scan, and its file is compared with NowIndex's.
        /// NowIndex is kept when it is 115, when NowIndex-1 is unavailable, or when it shares
        /// MaxIndex's file and NowIndex back to NowIndex-5 are all available. Otherwise it moves
        /// back to the first gap among those six indices. If there is none, and a gap lies within
        /// NowIndex to NowIndex+4, it moves forward to the next file's first available sample.
        /// </summary>
        public void sensorTime_adjust(ref int NowIndex,int MaxIndex)
        {
            //戻りの最大許容で、後ろにずらす余地がない場合は、調整なし。
            if (NowIndex == 115)
            {
                return;//そのまま返す。
            }
            var gapBehind = false;
            int k = 0;
            //前後のデータがファイルの切り替わりかどうか
            //前側のデータが時間取れているか？)
            //後ろのデータが、0秒か 前1を確認
            //1. 後ろが場合の場合は、そのまま。
            if (m_GPS_SENSOR_DATA.FileIndex[MaxIndex] == m_GPS_SENSOR_DATA.FileIndex[NowIndex])
            {
                // Checks NowIndex and the five indices before it.
                for (int kk = 0; kk > -6; kk--)
                {
                    if (m_GPS_SENSOR_DATA.Dataavailable[NowIndex + kk] == false)
                    {
                        gapBehind = true;
                        break;
                    }
                }
                if (!gapBehind)
                {
                    return;
                }
            }

            //折り返し直後は、ない
            if (m_GPS_SENSOR_DATA.Dataavailable[NowIndex - 1] == false)
            {
                return;//そのまま返す。
            }

            gapBehind = false;
            k = NowIndex;
            // k tracks NowIndex+kk, so at the first unavailable index it equals that index. With
            // NowIndex 200 and index 198 missing, 200 and 199 pass and NowIndex becomes 198.
            for (int kk = 0; kk > -6; kk--)
            {
                if (m_GPS_SENSOR_DATA.Dataavailable[NowIndex + kk] == false)
                {
                    gapBehind = true;
                    break;
                }
                k--;
            }
            if (gapBehind)
            {
                NowIndex = k;
                return;
            }

            Boolean gapAhead = false;
            // Checks NowIndex and the four indices after it.
            for (int kk = 0; kk <5; kk++)
            {
                if (m_GPS_SENSOR_DATA.Dataavailable[NowIndex + kk] == false)
                {
                    gapAhead = true;
                    break;
                }
            }
            var searchFileIndex = m_GPS_SENSOR_DATA.FileIndex[NowIndex] + 1; //次のファイルを探す

            if (gapAhead)
            {
                k = NowIndex;
                // k counts up together with kk. It ends at the first available sample whose file
                // index is one higher, or at MaxIndex if there is none.
                for (int kk = NowIndex; kk < MaxIndex; kk++)
                {
                    if ((m_GPS_SENSOR_DATA.Dataavailable[kk] == true) && (searchFileIndex == m_GPS_SENSOR_DATA.FileIndex[kk]))
                    {
                        break;//こいつのNowIndex--をするとファイルを戻ってしまう。サイズが違ったり、グラフ作成がおかしくなるので、戻らない。
                    }
                    k++;
                }
                NowIndex = k;
                return;
            }
            return;
        }
        /// <summary>
        /// hour is index/3600, and minute is the total count of whole minutes. For the indices
        /// below 3600 used here, this gives correct times: 5 gives 0:00:05 and 135 gives 0:02:15.
        /// </summary>
        public void Index2Time(int index, ref int hr, ref int mn, ref int sc)
        {
            var hour = (index / 60) / 60;
            var minute = index / 60;
            var seconds = index - (hour * 3600 + minute * 60);
            hr = hour;
            mn = minute;
            sc = seconds;
        }

        /// <summary>
        /// Detaches the series from the plot; the sample collections keep their points.
        /// </summary>
        public void Sensor_Graph_DisplayOFF()
        {
            seriesX.ItemsSource = null;
            seriesY.ItemsSource = null;
            seriesZ.ItemsSource = null;
        }

        /// <summary>
        /// Picks the window from ActualWidth. 1000 or more gives 130 s; 900, 800, 700 and 600 give
        /// 110, 90, 70 and 50 s; anything narrower gives 30 s, so a width of 850 gives Sec90. With
        /// data it redraws from OldIndex by ref, so the found index is written back into OldIndex.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!Graph_Ready)
            {
                return;
            }
            if (ActualWidth >= 1000)
            {

                SensorFormat = SensorWidth.Sec130;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(130, SensorFormat, Data_Ready);
                }
            }
            else if (ActualWidth >= 900)
            {
                SensorFormat = SensorWidth.Sec110;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(110, SensorFormat, Data_Ready);
                }
            }
            else if (ActualWidth >= 800)
            {
                SensorFormat = SensorWidth.Sec90;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(90, SensorFormat, Data_Ready);
                }
            }
            else if (ActualWidth >= 700)
            {
                SensorFormat = SensorWidth.Sec70;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(70, SensorFormat, Data_Ready);
                }
            }
            else if (ActualWidth >= 600)
            {
                SensorFormat = SensorWidth.Sec50;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(50, SensorFormat, Data_Ready);
                }
            }
            else
            {
                SensorFormat = SensorWidth.Sec30;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(30, SensorFormat, Data_Ready);
                }
            }
        }

        /// <summary>
        /// Steps the vertical scale one level down: R60 to R30, R90 to R60, and any other value
        /// (R180) to R90. At R30 it does nothing. Labels and the tick step are set at once; the
        /// limits and the redraw are applied on the dispatcher below. Visible limits are
        /// ±STANDARD_Y_VAL times the new step, and the absolute limits are ±7, ±11 or ±16.
        /// </summary>
        private void down_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var min = 0.0;
            var absMin = 0.0;
            var max = 0.0;
            var absMax = 0.0;
            var minRange = 0.0;
            var maxRange = 0.0;

            switch (SensorXRange)
            {
                case SensorRange.R30:
                    return;
                case SensorRange.R60:
                    OxyModel.AxisY_Set(4, 1);
                    absMin = -7;
                    min = -OxyPlot_Model.STANDARD_Y_VAL * 1;
                    max = Math.Abs(min);
                    absMax = 7;
                    minRange = -18;
                    maxRange = 18;
                    OxyModel.Y.MajorStep = 1;
                    OxyModel.AxisY_Clear(9);
                    OxyModel.AxisY_Add(0, " ");
                    OxyModel.AxisY_Add(1, " -3.0G");
                    OxyModel.AxisY_Add(2, " -2.0G");
                    OxyModel.AxisY_Add(3, " -1.0G");
                    OxyModel.AxisY_Add(4, "0G");
                    OxyModel.AxisY_Add(5, "  1.0G");
                    OxyModel.AxisY_Add(6, "  2.0G");
                    OxyModel.AxisY_Add(7, "  3.0G");
                    OxyModel.AxisY_Add(8, "  ");
                    SensorXRange = SensorRange.R30;
                    break;
                case SensorRange.R90:
                    OxyModel.AxisY_Set(8, 2);
                    absMin = -11;
                    min = -7.99;
                    max = 7.99;
                    absMax = 11;
                    minRange = -18;
                    maxRange = 18;
                    min = -OxyPlot_Model.STANDARD_Y_VAL * 2;
                    max = Math.Abs(min);
                    OxyModel.Y.MajorStep = 2;
                    OxyModel.AxisY_Clear(9);
                    OxyModel.AxisY_Add(0, " ");
                    OxyModel.AxisY_Add(1, " -6.0G");
                    OxyModel.AxisY_Add(2, " -4.0G");
                    OxyModel.AxisY_Add(3, " -2.0G");
                    OxyModel.AxisY_Add(4, "0G");
                    OxyModel.AxisY_Add(5, "  2.0G");
                    OxyModel.AxisY_Add(6, "  4.0G");
                    OxyModel.AxisY_Add(7, "  6.0G");
                    OxyModel.AxisY_Add(8, " ");
                    SensorXRange = SensorRange.R60;
                    break;
                default:
                    OxyModel.AxisY_Set(12, 3);
                    absMin = -16;
                    min = -11.99;
                    max = 11.99;
                    absMax = 16;
                    min = -OxyPlot_Model.STANDARD_Y_VAL * 3;
                    max = Math.Abs(min);
                    minRange = -24;
                    maxRange = 24;
                    OxyModel.Y.MajorStep = 3;
                    OxyModel.AxisY_Clear(9);
                    OxyModel.AxisY_Add(0, " ");
                    OxyModel.AxisY_Add(1, " -9.0G");
                    OxyModel.AxisY_Add(2, " -6.0G");
                    OxyModel.AxisY_Add(3, " -3.0G");
                    OxyModel.AxisY_Add(4, "0G");
                    OxyModel.AxisY_Add(5, "  3.0G");
                    OxyModel.AxisY_Add(6, "  6.0G");
                    OxyModel.AxisY_Add(7, "  9.0G");
                    OxyModel.AxisY_Add(8, " ");
                    SensorXRange = SensorRange.R90;
                    break;
            }

            // Applies the limits computed above. When data is not ready, max_change gets 30 s
            // together with the current SensorFormat.
            this.Dispatcher.Invoke(() =>
            {
                OxyModel.Y.Minimum = min;
                OxyModel.Y.AbsoluteMinimum = absMin;
                OxyModel.Y.Maximum = max;
                OxyModel.Y.AbsoluteMaximum = absMax;
                OxyModel.Y.MinimumRange = minRange;
                OxyModel.Y.MaximumRange = maxRange;
                if (Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(30, SensorFormat, Data_Ready);
                }
            });
        }

        /// <summary>
        /// Works like the down handler in the other direction: R30 to R60, R60 to R90 and R90 to
        /// R180, with absolute limits of ±11, ±16 and ±26 and labels up to ±18G. At R180 it does
        /// nothing.
        /// </summary>
        private void up_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            var min = 0.0;
            var absMin = 0.0;
            var max = 0.0;
            var absMax = 0.0;
            var minRange = 0.0;
            var maxRange = 0.0;

            switch (SensorXRange)
            {
                case SensorRange.R30:
                    OxyModel.AxisY_Set(8, 2);
                    absMin = -11;
                    min = -OxyPlot_Model.STANDARD_Y_VAL * 2;
                    max = Math.Abs(min);
                    absMax = 11;
                    minRange = -18;
                    maxRange = 18;
                    OxyModel.Y.MajorStep = 2;
                    OxyModel.AxisY_Clear(9);
                    OxyModel.AxisY_Add(0, " ");
                    OxyModel.AxisY_Add(1, " -6.0G");
                    OxyModel.AxisY_Add(2, " -4.0G");
                    OxyModel.AxisY_Add(3, " -2.0G");
                    OxyModel.AxisY_Add(4, "0G");
                    OxyModel.AxisY_Add(5, "  2.0G");
                    OxyModel.AxisY_Add(6, "  4.0G");
                    OxyModel.AxisY_Add(7, "  6.0G");
                    OxyModel.AxisY_Add(8, "   ");
                    SensorXRange = SensorRange.R60;
                    break;
                case SensorRange.R60:
                    OxyModel.AxisY_Set(12, 3);
                    absMin = -16;
                    min = -11.99;
                    max = 11.99;
                    absMax = 16;
                    minRange = -24;
                    maxRange = 24;
                    min = -OxyPlot_Model.STANDARD_Y_VAL * 3;
                    max = Math.Abs(min);
                    OxyModel.Y.MajorStep = 3;
                    OxyModel.AxisY_Clear(9);
                    OxyModel.AxisY_Add(0, " ");
                    OxyModel.AxisY_Add(1, " -9.0G");
                    OxyModel.AxisY_Add(2, " -6.0G");
                    OxyModel.AxisY_Add(3, " -3.0G");
                    OxyModel.AxisY_Add(4, "0G");
                    OxyModel.AxisY_Add(5, "  3.0G");
                    OxyModel.AxisY_Add(6, "  6.0G");
                    OxyModel.AxisY_Add(7, "  9.0G");
                    OxyModel.AxisY_Add(8, "  ");
                    SensorXRange = SensorRange.R90;
                    break;
                case SensorRange.R90:
                    OxyModel.AxisY_Set(24, 6);
                    absMin = -26;
                    min = -23.99;
                    max = 23.99;
                    absMax = 26;
                    minRange = -48;
                    maxRange = 48;
                    min = -OxyPlot_Model.STANDARD_Y_VAL * 6;
                    max = Math.Abs(min);
                    OxyModel.Y.MajorStep = 6;
                    OxyModel.AxisY_Clear(9);
                    OxyModel.AxisY_Add(0, " ");
                    OxyModel.AxisY_Add(1, "-18.0G");
                    OxyModel.AxisY_Add(2, "-12.0G");
                    OxyModel.AxisY_Add(3, " -6.0G");
                    OxyModel.AxisY_Add(4, "0G");
                    OxyModel.AxisY_Add(5, "  6.0G");
                    OxyModel.AxisY_Add(6, " 12.0G");
                    OxyModel.AxisY_Add(7, " 18.0G");
                    OxyModel.AxisY_Add(8, " ");
                    SensorXRange = SensorRange.R180;
                    break;
                default:
                    return;
            }

            this.Dispatcher.Invoke(() =>
            {
                OxyModel.Y.Minimum = min;
                OxyModel.Y.AbsoluteMinimum = absMin;
                OxyModel.Y.Maximum = max;
                OxyModel.Y.AbsoluteMaximum = absMax;
                OxyModel.Y.MinimumRange = minRange;
                OxyModel.Y.MaximumRange = maxRange;
                if(Data_Ready)
                {
                    Sensor_Graph_Display(ref OldIndex);
                }
                else
                {
                    OxyModel.max_change(30, SensorFormat, Data_Ready);
                }
            });
        }

        /// <summary>
        /// Raises EDR_Sensor_Close with the clicked element as sender; nothing happens when no
        /// handler is attached.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (EDR_Sensor_Close != null)
            {
                EDR_Sensor_Close(sender, EventArgs.Empty);
            }
        }

        private void UserControl_Sensor_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseEnterFlg = false;
        }

        private void UserControl_Sensor_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseEnterFlg = true;
        }
    }
}
