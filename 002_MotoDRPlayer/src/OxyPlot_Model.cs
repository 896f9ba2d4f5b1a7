/*
 * Configures an OxyPlot WPF chart for sensor traces measured in G over a time axis in seconds.
 * Init takes the plot, axes and series from the caller, seeds the axis label tables, styles both
 * axes and removes every input binding. Labels are not computed from values: the two formatters
 * look up strings in static arrays, AxisX by tens of seconds and AxisY through the offset ts and
 * step wr. Because those arrays and ts and wr are static, a change made through one instance
 * affects the labels of every chart. max_change later widens the X range and resizes the label
 * table for a chosen time window.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TimeSpanAxis = OxyPlot.Wpf.TimeSpanAxis;
using LinearAxis = OxyPlot.Wpf.LinearAxis;
using LineSeries = OxyPlot.Wpf.LineSeries;

namespace Moto_DR_Player
{
    public class OxyPlot_Model
    {
        public OxyPlot.Wpf.Plot Plot { get; private set; }
        public TimeSpanAxis X { get; private set; }
        public LinearAxis Y { get; private set; }
        public LineSeries LineSeries { get; private set; }

        public static double STANDARD_Y_VAL = 4;
        /// <summary>
        /// Nine entries matching the default range: with ts 4 and wr 1, a y of -4 to 4 maps to
        /// index 0 to 8.
        /// </summary>
        static string[] AxisY = new string[] { " ", " -3.0G", " -2.0G", " -1.0G", "0G", "  1.0G", "  2.0G", "  3.0G", "   " };
        public static string[] AxisX;
        public static int ts  = 4;
        public static double wr = 1;
        /// <summary>
        /// Read by InitAxisY, which Init calls, so it has to be set before Init.
        /// </summary>
        public double dpix;

        private System.Func<double, String> labelFormatter = (double y) =>
        {
            // Example: y = -3 gives (-3 + 4) / 1 = 1, giving " -3.0G"; y = 0 gives index 4, giving
            // "0G". Convert.ToInt32 rounds rather than truncates.
            return AxisY[System.Convert.ToInt32((y + ts) / wr)];
        };

        private System.Func<double, String> labelFormatterx = (double x) =>
        {
            // One label per 10 seconds: x = 20 reads AxisX[2]. With 4 labels, x = 35 gives 3.5,
            // which is above 3, so it gets an empty label.
            return (x/10 > AxisX.Length - 1) ? "" : AxisX[(int)(x / 10)];
        };

        public OxyPlot_Model()
        {

        }

        public void Init(OxyPlot.Wpf.Plot plot,TimeSpanAxis x, LinearAxis y, LineSeries seriesX, LineSeries seriesY, LineSeries seriesZ)
        {
            Plot = plot;
            this.X = x;
            this.Y = y;

            LineSeries = seriesX;
            LineSeries = seriesY;
            LineSeries = seriesZ;
            // Four labels cover the initial 5 to 35 second range in steps of 10.
            AxisX_Clear(4);
            AxisX_Add(0, "00:00:00");
            AxisX_Add(1, "00:00:00");
            AxisX_Add(2, "00:00:00");
            AxisX_Add(3, "00:00:00");
            InitAxisY();
            InitAxisX();
            Plot.Title = "";

            InitController();
        }

        public void InitController()
        {
            // With every mouse and key binding removed, the plot cannot be panned, zoomed or
            // tracked by the user.
            Plot.ActualController.UnbindAll();
        }

        public void InitSeries()
        {
            // line series
            LineSeries.CanTrackerInterpolatePoints = true;
            LineSeries.StrokeThickness = 5;
            LineSeries.Color = Colors.Blue;
            // The X value is formatted as minutes, seconds and tenths because the X axis is a
            // TimeSpan axis.
            LineSeries.TrackerFormatString = "{Tag}\n{1} : {2:mm\\:ss\\.f}\n{3} : {4:0.000}";

        }

        public void InitAxisX()
        {
            X.Position = AxisPosition.Bottom;

            X.MajorGridlineColor = System.Windows.Media.Color.FromArgb(204, 227, 227, 227);
            X.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            X.MajorGridlineThickness = 1;

            X.MinorGridlineColor = System.Windows.Media.Color.FromArgb(153, 227, 227, 227);
            X.MinorGridlineStyle = OxyPlot.LineStyle.Solid;
            X.MinorGridlineThickness = 0;



            X.TickStyle = TickStyle.Crossing;

            X.LabelFormatter = labelFormatterx;

            var minTimeSpan = new TimeSpan(0,0,5);
            var maxTimeSpan = new TimeSpan(0,0,35);
            X.MajorStep = 10;
            // Minimum and AbsoluteMinimum are equal, as are Maximum and AbsoluteMaximum, so the
            // view stays pinned at 5 to 35 seconds.
            X.Minimum = minTimeSpan.TotalSeconds;
            X.AbsoluteMinimum = minTimeSpan.TotalSeconds;
            X.Maximum = maxTimeSpan.TotalSeconds;
            X.AbsoluteMaximum = maxTimeSpan.TotalSeconds;
            X.MinimumRange = 0;
            X.MaximumRange = maxTimeSpan.TotalSeconds*10;
            
        }
        public void InitAxisY()
        {
            // Matches only a display of exactly 168 DPI, 1.75 times 96; every other DPI gets font
            // size 12.
            if (dpix/96 == 1.75)
            {
                Y.FontSize = 8;
            }
            else
            {
                Y.FontSize = 12;
            }
            Y.Position = AxisPosition.Left;
            Y.MajorGridlineColor = System.Windows.Media.Color.FromArgb(204, 227, 227, 227);
            Y.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            Y.MajorGridlineThickness = 1;


            Y.MinorGridlineColor = System.Windows.Media.Color.FromArgb(153, 227, 227, 227);
            Y.MinorGridlineStyle = OxyPlot.LineStyle.Solid;
            Y.MinorGridlineThickness = 0;

            Y.TickStyle = TickStyle.Crossing;

            Y.MajorStep = 1;

            Y.LabelFormatter = labelFormatter;

            // The shown range of -4 to 4 matches the nine-entry AxisY table and the default ts of
            // 4.
            Y.Minimum = -OxyPlot_Model.STANDARD_Y_VAL;
            Y.AbsoluteMinimum = -7;
            Y.Maximum = OxyPlot_Model.STANDARD_Y_VAL;
            Y.AbsoluteMaximum = 7;
            Y.MinimumRange = -18;
            Y.MaximumRange = 18;
            }
        public void AxisX_Clear(int count)
        {
            // The array is replaced, not resized, so every label has to be added again after a
            // clear; indexes must stay below count.
            AxisX = new string[count];
        }
        public void AxisX_Add(int index, string str)
        {
            AxisX[index] = str;
        }
        public void AxisY_Clear(int count)
        {
            // A new table must cover every index the formatter computes, (y + ts) / wr, across the
            // visible range.
            AxisY = new string[count];
        }
        public void AxisY_Add(int index, string str)
        {
            AxisY[index] = str;
        }
        public void AxisY_Set(int its, double iwr)
        {
            // Static, so changing these shifts the Y labels of every chart at once.
            ts = its;
            wr = iwr;
        }
        public void AddItem()
        {

        }
        public void SaveImage()
        {
            System.Windows.Media.Imaging.BitmapSource img = Plot.ToBitmap();


            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(img));
            // Written to the current working directory; FileMode.Create overwrites an existing
            // file.
            using (var stream = new FileStream("output_2.png", FileMode.Create))
                encoder.Save(stream);
        }

        public void max_change(int value, SensorViewerUserControl.SensorWidth width, bool Data_Ready)
        {
            int hr = 0, mn = 0, sc = 0;
            int hrr = 0, mnn = 0, scc = 0;
            TimeSpan min;
            TimeSpan max;
            // Every width starts at 5 seconds and ends 5 plus its width; the label count is width
            // / 10 + 1, so 30 seconds gives 4 labels and the default case, 130 seconds, gives 14.
            switch (width)
            {
                case SensorViewerUserControl.SensorWidth.Sec30:

                    // Index2Time(5) gives 0:0:5, so min is 5 seconds.
                    Index2Time(5, ref hrr, ref mnn, ref scc);
                    min = new TimeSpan(hrr, mnn, scc);
                    Index2Time(5 + 30, ref hr, ref mn, ref sc);
                    max = new TimeSpan(hr, mn, sc);
                    AxisX_Clear(4);
                    AxisX_Add(0, "00:00:00");
                    AxisX_Add(1, "00:00:00");
                    AxisX_Add(2, "00:00:00");
                    AxisX_Add(3, "00:00:00");

                    break;
                case SensorViewerUserControl.SensorWidth.Sec50:

                    Index2Time(5, ref hrr, ref mnn, ref scc);
                    min = new TimeSpan(hrr, mnn, scc);
                    Index2Time(5 + 50, ref hr, ref mn, ref sc);
                    max = new TimeSpan(hr, mn, sc);
                    AxisX_Clear(6);
                    AxisX_Add(0, "00:00:00");
                    AxisX_Add(1, "00:00:00");
                    AxisX_Add(2, "00:00:00");
                    AxisX_Add(3, "00:00:00");
                    AxisX_Add(4, "00:00:00");
                    AxisX_Add(5, "00:00:00");

                    break;
                case SensorViewerUserControl.SensorWidth.Sec70:

                    Index2Time(5, ref hrr, ref mnn, ref scc);
                    min = new TimeSpan(hrr, mnn, scc);
                    Index2Time(5 + 70, ref hr, ref mn, ref sc);
                    max = new TimeSpan(hr, mn, sc);
                    AxisX_Clear(8);
                    AxisX_Add(0, "00:00:00");
                    AxisX_Add(1, "00:00:00");
                    AxisX_Add(2, "00:00:00");
                    AxisX_Add(3, "00:00:00");
                    AxisX_Add(4, "00:00:00");
                    AxisX_Add(5, "00:00:00");
                    AxisX_Add(6, "00:00:00");
                    AxisX_Add(7, "00:00:00");
                    break;
                case SensorViewerUserControl.SensorWidth.Sec90:

                    Index2Time(5, ref hrr, ref mnn, ref scc);
                    min = new TimeSpan(hrr, mnn, scc);
                    Index2Time(5 + 90, ref hr, ref mn, ref sc);
                    max = new TimeSpan(hr, mn, sc);
                    AxisX_Clear(10);
                    AxisX_Add(0, "00:00:00");
                    AxisX_Add(1, "00:00:00");
                    AxisX_Add(2, "00:00:00");
                    AxisX_Add(3, "00:00:00");
                    AxisX_Add(4, "00:00:00");
                    AxisX_Add(5, "00:00:00");
                    AxisX_Add(6, "00:00:00");
                    AxisX_Add(7, "00:00:00");
                    AxisX_Add(8, "00:00:00");
                    AxisX_Add(9, "00:00:00");
                    break;
                case SensorViewerUserControl.SensorWidth.Sec110:

                    Index2Time(5, ref hrr, ref mnn, ref scc);
                    min = new TimeSpan(hrr, mnn, scc);
                    Index2Time(5 + 110, ref hr, ref mn, ref sc);
                    max = new TimeSpan(hr, mn, sc);
                    AxisX_Clear(12);
                    AxisX_Add(0, "00:00:00");
                    AxisX_Add(1, "00:00:00");
                    AxisX_Add(2, "00:00:00");
                    AxisX_Add(3, "00:00:00");
                    AxisX_Add(4, "00:00:00");
                    AxisX_Add(5, "00:00:00");
                    AxisX_Add(6, "00:00:00");
                    AxisX_Add(7, "00:00:00");
                    AxisX_Add(8, "00:00:00");
                    AxisX_Add(9, "00:00:00");
                    AxisX_Add(10, "00:00:00");
                    AxisX_Add(11, "00:00:00");
                    break;
                default:
                    Index2Time(5, ref hrr, ref mnn, ref scc);
                    min = new TimeSpan(hrr, mnn, scc);
                    Index2Time(5 + 130, ref hr, ref mn, ref sc);
                    max = new TimeSpan(hr, mn, sc);
                    AxisX_Clear(14);
                    AxisX_Add(0, "00:00:00");
                    AxisX_Add(1, "00:00:00");
                    AxisX_Add(2, "00:00:00");
                    AxisX_Add(3, "00:00:00");
                    AxisX_Add(4, "00:00:00");
                    AxisX_Add(5, "00:00:00");
                    AxisX_Add(6, "00:00:00");
                    AxisX_Add(7, "00:00:00");
                    AxisX_Add(8, "00:00:00");
                    AxisX_Add(9, "00:00:00");
                    AxisX_Add(10, "00:00:00");
                    AxisX_Add(11, "00:00:00");
                    AxisX_Add(12, "00:00:00");
                    AxisX_Add(13, "00:00:00");
                    break;
            }
            // AbsoluteMinimum and AbsoluteMaximum are set along with the view, so the chart cannot
            // be moved outside the new window.
            X.MajorStep = 10;
            this.X.Minimum = min.TotalSeconds;
            X.AbsoluteMinimum = min.TotalSeconds;
            this.X.Maximum = max.TotalSeconds;

            X.AbsoluteMaximum = max.TotalSeconds;
        }
        public void Index2Time(uint index, ref int hr, ref int mn, ref int sc)
        {
            // For index 135: hour 0, minute 2, second 135 - 120 = 15, and TimeSpan(0, 2, 15)
            // equals 135 seconds, as max_change needs.
            int hour = (int)(index / 60 / 60);
            int minute = (int)(index / 60);
            int second = (int)index - (hour * 3600 + minute * 60);
            hr = hour;
            mn = minute;
            sc = second;
            return;
        }

    }
}
