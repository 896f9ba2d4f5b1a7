// Stand-in for the WPF view of OxyPlot (package OxyPlot.Wpf), which no registry here serves.
// Only the members that the player calls: the plot keeps its axes and series in OxyPlot.Core's
// own PlotModel, so values set here land in the real model; it renders nothing.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        public PlotModel ActualModel { get; } = new PlotModel();
        public IPlotController ActualController { get; } = new PlotController();
        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();
        public ObservableCollection<LineSeries> Series { get; } = new ObservableCollection<LineSeries>();

        public Plot()
        {
            Axes.CollectionChanged += (s, e) => Sync(e, ActualModel.Axes, (Axis a) => a.InternalAxis);
            Series.CollectionChanged += (s, e) => Sync(e, ActualModel.Series, (LineSeries l) => l.InternalSeries);
        }

        static void Sync<TView, TCore>(NotifyCollectionChangedEventArgs e, ElementCollection<TCore> target, System.Func<TView, TCore> core) where TCore : PlotElement
        {
            if (e.OldItems != null)
                foreach (TView item in e.OldItems) target.Remove(core(item));
            if (e.NewItems != null)
                foreach (TView item in e.NewItems) target.Add(core(item));
        }

        public string Title
        {
            get { return ActualModel.Title; }
            set { ActualModel.Title = value; }
        }

        /// <summary>A bitmap of the plot's size; the stand-in draws nothing into it.</summary>
        public BitmapSource ToBitmap()
        {
            var bmp = new RenderTargetBitmap(System.Math.Max(1, (int)ActualWidth), System.Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(this);
            return bmp;
        }

        internal static OxyColor ToOxy(Color c)
        {
            return OxyColor.FromArgb(c.A, c.R, c.G, c.B);
        }

        internal static Color FromOxy(OxyColor c)
        {
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
