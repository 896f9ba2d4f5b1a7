using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace U2UConsult
{
    /// <summary>
    /// Indeterminate busy indicator: a ring of dots fading from head to tail that turns one dot
    /// step every 100 ms while the control is visible. It scales to the size it is given, 40 x 40
    /// unless the markup sets one.
    /// </summary>
    public class CircularProgressBar : UserControl
    {
        private const int DOT_COUNT = 9;
        private readonly RotateTransform rotate = new RotateTransform(0, 60, 60);
        private readonly DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);

        public CircularProgressBar()
        {
            Canvas canvas = new Canvas { Width = 120, Height = 120, RenderTransform = rotate };
            for (int i = 0; i < DOT_COUNT; i++)
            {
                // Dot 0 is the head at 12 o'clock; each following dot lies one step further
                // anticlockwise and fainter, so the turning ring leaves a tail behind it.
                double angle = -i * 2 * Math.PI / DOT_COUNT;
                Ellipse dot = new Ellipse
                {
                    Width = 20,
                    Height = 20,
                    Fill = Brushes.SteelBlue,
                    Opacity = 1.0 - i * 0.9 / DOT_COUNT
                };
                Canvas.SetLeft(dot, 50 + 50 * Math.Sin(angle));
                Canvas.SetTop(dot, 50 - 50 * Math.Cos(angle));
                canvas.Children.Add(dot);
            }
            Content = new Viewbox { Child = canvas };
            Width = 40;
            Height = 40;

            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += (s, e) => rotate.Angle = (rotate.Angle + 360.0 / DOT_COUNT) % 360;
            // The progress windows are hidden rather than closed, so the timer follows visibility.
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    timer.Start();
                }
                else
                {
                    timer.Stop();
                }
            };
        }
    }
}
