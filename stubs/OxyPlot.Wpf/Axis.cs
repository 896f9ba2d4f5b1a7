// Stand-in for OxyPlot.Wpf's axes (see Plot.cs): each property is kept in OxyPlot.Core's axis.
using System;
using System.Windows;
using System.Windows.Media;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public abstract class Axis : FrameworkElement
    {
        internal OxyPlot.Axes.Axis InternalAxis { get; }

        protected Axis(OxyPlot.Axes.Axis axis)
        {
            InternalAxis = axis;
        }

        /// <summary>
        /// Unlike OxyPlot.Wpf, where each of these is a dependency property copied into the core
        /// axis when the plot updates, these read and write InternalAxis at once, so bindings and
        /// styles cannot target them.
        /// </summary>
        public AxisPosition Position { get { return InternalAxis.Position; } set { InternalAxis.Position = value; } }
        public Color MajorGridlineColor { get { return Plot.FromOxy(InternalAxis.MajorGridlineColor); } set { InternalAxis.MajorGridlineColor = Plot.ToOxy(value); } }
        public LineStyle MajorGridlineStyle { get { return InternalAxis.MajorGridlineStyle; } set { InternalAxis.MajorGridlineStyle = value; } }
        public double MajorGridlineThickness { get { return InternalAxis.MajorGridlineThickness; } set { InternalAxis.MajorGridlineThickness = value; } }
        public Color MinorGridlineColor { get { return Plot.FromOxy(InternalAxis.MinorGridlineColor); } set { InternalAxis.MinorGridlineColor = Plot.ToOxy(value); } }
        public LineStyle MinorGridlineStyle { get { return InternalAxis.MinorGridlineStyle; } set { InternalAxis.MinorGridlineStyle = value; } }
        public double MinorGridlineThickness { get { return InternalAxis.MinorGridlineThickness; } set { InternalAxis.MinorGridlineThickness = value; } }
        public TickStyle TickStyle { get { return InternalAxis.TickStyle; } set { InternalAxis.TickStyle = value; } }
        public Func<double, string> LabelFormatter { get { return InternalAxis.LabelFormatter; } set { InternalAxis.LabelFormatter = value; } }
        public double FontSize { get { return InternalAxis.FontSize; } set { InternalAxis.FontSize = value; } }
        public double MajorStep { get { return InternalAxis.MajorStep; } set { InternalAxis.MajorStep = value; } }
        public double Minimum { get { return InternalAxis.Minimum; } set { InternalAxis.Minimum = value; } }
        public double Maximum { get { return InternalAxis.Maximum; } set { InternalAxis.Maximum = value; } }
        public double AbsoluteMinimum { get { return InternalAxis.AbsoluteMinimum; } set { InternalAxis.AbsoluteMinimum = value; } }
        public double AbsoluteMaximum { get { return InternalAxis.AbsoluteMaximum; } set { InternalAxis.AbsoluteMaximum = value; } }
        public double MinimumRange { get { return InternalAxis.MinimumRange; } set { InternalAxis.MinimumRange = value; } }
        public double MaximumRange { get { return InternalAxis.MaximumRange; } set { InternalAxis.MaximumRange = value; } }
    }

    public class LinearAxis : Axis
    {
        public LinearAxis() : base(new OxyPlot.Axes.LinearAxis()) { }
    }

    public class TimeSpanAxis : Axis
    {
        public TimeSpanAxis() : base(new OxyPlot.Axes.TimeSpanAxis()) { }
    }
}
