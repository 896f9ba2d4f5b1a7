// Stand-in for OxyPlot.Wpf's LineSeries (see Plot.cs): each property is kept in OxyPlot.Core's series.
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class LineSeries : FrameworkElement
    {
        internal OxyPlot.Series.LineSeries InternalSeries { get; } = new OxyPlot.Series.LineSeries();

        /// <summary>
        /// Unlike OxyPlot.Wpf's dependency properties, these write straight to the core series, so
        /// XAML bindings cannot target them.
        /// </summary>
        public IEnumerable ItemsSource { get { return InternalSeries.ItemsSource; } set { InternalSeries.ItemsSource = value; } }
        public string DataFieldX { get { return InternalSeries.DataFieldX; } set { InternalSeries.DataFieldX = value; } }
        public string DataFieldY { get { return InternalSeries.DataFieldY; } set { InternalSeries.DataFieldY = value; } }
        public Color Color { get { return Plot.FromOxy(InternalSeries.Color); } set { InternalSeries.Color = Plot.ToOxy(value); } }
        public double StrokeThickness { get { return InternalSeries.StrokeThickness; } set { InternalSeries.StrokeThickness = value; } }
        public bool CanTrackerInterpolatePoints { get { return InternalSeries.CanTrackerInterpolatePoints; } set { InternalSeries.CanTrackerInterpolatePoints = value; } }
        public string TrackerFormatString { get { return InternalSeries.TrackerFormatString; } set { InternalSeries.TrackerFormatString = value; } }
    }
}
