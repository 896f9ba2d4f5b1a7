using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Moto_DR_Player
{
    /// <summary>
    /// Zooms a player's video around its centre and lets the user pan it by dragging with the left
    /// mouse button on the grid that lies over the player. The pan offset is kept in the given
    /// TranslateTransform and is bounded so the zoomed video always covers the player area.
    /// </summary>
    public class FENLEVELZoomDragHelper
    {
        private Grid grid;
        private MSCUWPMediaElement mediaElement;
        private TranslateTransform translate;
        private float scale = 1;
        private Point dragStart;
        private Point translateStart;
        private bool isDragging = false;

        /// <summary>
        /// When false, mouse drags on the grid do nothing; the zoom itself is unaffected.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public void supportFor(Grid g, MSCUWPMediaElement mediaElement, TranslateTransform translate)
        {
            if (this.grid != null)
            {
                this.grid.MouseLeftButtonDown -= Grid_MouseLeftButtonDown;
                this.grid.MouseMove -= Grid_MouseMove;
                this.grid.MouseLeftButtonUp -= Grid_MouseLeftButtonUp;
            }
            this.grid = g;
            this.mediaElement = mediaElement;
            this.translate = translate;
            this.grid.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
            this.grid.MouseMove += Grid_MouseMove;
            this.grid.MouseLeftButtonUp += Grid_MouseLeftButtonUp;
            apply();
        }

        /// <summary>
        /// Sets the zoom factor; any value of 1 or less (the caller passes 0 to reset) means no
        /// zoom. The pan offset is narrowed to the new bounds.
        /// </summary>
        public void zoom(float scale)
        {
            this.scale = Math.Max(scale, 1);
            clamp();
            apply();
        }

        /// <summary>
        /// Puts the zoomed video back in the centre.
        /// </summary>
        public void resetPos()
        {
            if (this.translate == null)
            {
                return;
            }
            this.translate.X = 0;
            this.translate.Y = 0;
            apply();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Panning only makes sense while zoomed in.
            if (!Enabled || this.scale <= 1)
            {
                return;
            }
            this.isDragging = true;
            this.dragStart = e.GetPosition(this.grid);
            this.translateStart = new Point(this.translate.X, this.translate.Y);
            this.grid.CaptureMouse();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isDragging)
            {
                return;
            }
            Point pos = e.GetPosition(this.grid);
            this.translate.X = this.translateStart.X + pos.X - this.dragStart.X;
            this.translate.Y = this.translateStart.Y + pos.Y - this.dragStart.Y;
            clamp();
            apply();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.isDragging)
            {
                return;
            }
            this.isDragging = false;
            this.grid.ReleaseMouseCapture();
        }

        /// <summary>
        /// A video scaled by s around its centre overhangs each side by (s - 1) / 2 of its size, so
        /// the offset may not exceed that; e.g. width 800 at 2x allows -400 to 400.
        /// </summary>
        private void clamp()
        {
            if (this.translate == null || this.mediaElement == null)
            {
                return;
            }
            double maxX = (this.scale - 1) * this.mediaElement.ActualWidth / 2;
            double maxY = (this.scale - 1) * this.mediaElement.ActualHeight / 2;
            this.translate.X = Math.Min(Math.Max(this.translate.X, -maxX), maxX);
            this.translate.Y = Math.Min(Math.Max(this.translate.Y, -maxY), maxY);
        }

        /// <summary>
        /// The video is drawn by the UWP element inside the host, so the scale and offset are set
        /// on that element, where the host clips them to the player area.
        /// </summary>
        private void apply()
        {
            if (this.mediaElement == null || this.mediaElement._mediaElement == null)
            {
                return;
            }
            Windows.UI.Xaml.Controls.MediaElement media = this.mediaElement._mediaElement;
            media.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
            media.RenderTransform = new Windows.UI.Xaml.Media.CompositeTransform
            {
                ScaleX = this.scale,
                ScaleY = this.scale,
                TranslateX = this.translate == null ? 0 : this.translate.X,
                TranslateY = this.translate == null ? 0 : this.translate.Y
            };
        }
    }
}
