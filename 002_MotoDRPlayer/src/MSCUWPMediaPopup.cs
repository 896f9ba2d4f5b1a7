/*
 * Hosts UWP XAML content inside WPF through XAML Islands. MSCUWPImageWrapper shows a 106×60 Image,
 * exposed as img for callers to fill, inside a white one-pixel border on a black grid.
 * MSCUWPMediaPopup hosts a MediaElement that doesn't start on its own and raises LoadDone when
 * media opens; when playback stops it parks half a second before the end, paused. It also builds a
 * WPF Popup holding a white-on-black TextBlock, separate from the hosted content.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Toolkit.Wpf.UI.XamlHost;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

using System.Windows.Media.TextFormatting;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using OxyPlot.Axes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using WeltaLor;

using Windows.Media;
using Windows.Media.Playback;

using Colors = System.Windows.Media.Colors;
using Windows.UI.Composition;
using Windows.Graphics.DirectX;
using Windows.UI.Xaml.Hosting;
using Microsoft.Toolkit.Win32.UI.XamlHost;

namespace Moto_DR_Player
{
    class MSCUWPImageWrapper : WindowsXamlHostBase
    {
        Windows.UI.Xaml.Controls.Grid grid;
        public Windows.UI.Xaml.Controls.Image img;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The content has to be created and attached with SetContent before ChildInternal is
            // cast and filled.
            ChildInternal = UWPTypeFactory.CreateXamlContentByType("Windows.UI.Xaml.Controls.Grid");
            SetContent();
            grid = this.ChildInternal as Windows.UI.Xaml.Controls.Grid;

            // The black background fills the host area around the centred image.
            grid.Background = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255, 000, 000, 000));
            img = new Windows.UI.Xaml.Controls.Image();
            img.Width = 106;
            img.Height = 60;
            img.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Center;
            Windows.UI.Xaml.Controls.Border bor = new Windows.UI.Xaml.Controls.Border();
            bor.BorderThickness = new Windows.UI.Xaml.Thickness(1);
            bor.BorderBrush = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(255,255,255,255));
            grid.Children.Add(bor);
            bor.Child = img;
        }

    }

    public class MSCUWPMediaPopup : WindowsXamlHostBase
    {
        /// <summary>
        /// Public so the owning code can set the source and control playback directly.
        /// </summary>
        public Windows.UI.Xaml.Controls.MediaElement _mediaElement;

        public Windows.UI.Xaml.Controls.Grid grid;
        public System.Windows.Controls.TextBlock textBlock;
        public System.Windows.Controls.Primitives.Popup popup;
        public TimeSpan Position { get; set; }

        /// <summary>
        /// Raised from MediaOpened, once the element has opened the media.
        /// </summary>
        public event EventHandler LoadDone;

        /// <summary>
        /// Creates the preview MediaElement as the hosted content and the time label, which sits
        /// in a popup the controller places over the play bar.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ChildInternal = UWPTypeFactory.CreateXamlContentByType("Windows.UI.Xaml.Controls.MediaElement");
            SetContent();
            _mediaElement = this.ChildInternal as Windows.UI.Xaml.Controls.MediaElement;
            // With AutoPlay off, setting a source opens the media without starting playback.
            _mediaElement.AutoPlay = false;
            _mediaElement.CurrentStateChanged += _mediaElement_CurrentStateChanged;
            _mediaElement.MediaOpened += _mediaElement_MediaOpened;

            textBlock = new System.Windows.Controls.TextBlock();
            textBlock.Foreground = Brushes.White;
            textBlock.Background = Brushes.Black;
            textBlock.Padding = new Thickness(4, 1, 4, 1);
            popup = new System.Windows.Controls.Primitives.Popup();
            popup.Child = textBlock;
            popup.AllowsTransparency = true;
            // Relative placement offsets the popup from its placement target's top-left corner;
            // the target and offsets are left to the caller.
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
        }

        private void _mediaElement_CurrentStateChanged(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            switch (_mediaElement.CurrentState)
            {
                case Windows.UI.Xaml.Media.MediaElementState.Closed:
                    Common.Log("MediaElementState.Closed");
                    break;
                case Windows.UI.Xaml.Media.MediaElementState.Opening:
                    Common.Log("MediaElementState.Opening");
                    break;
                case Windows.UI.Xaml.Media.MediaElementState.Buffering:
                    Common.Log("MediaElementState.Buffering");
                    break;
                case Windows.UI.Xaml.Media.MediaElementState.Playing:
                    Common.Log("MediaElementState.Playing");
                    break;
                case Windows.UI.Xaml.Media.MediaElementState.Paused:
                    Common.Log("PopMedia.Paused");
                    break;
                case Windows.UI.Xaml.Media.MediaElementState.Stopped:
                    Common.Log("PopMedia.Stop");
                    // Play, then a seek to 500 ms before NaturalDuration, then Pause leaves the
                    // element paused near the end rather than in Stopped; a 60 s clip stops at
                    // 59.5 s.
                    _mediaElement.Play();
                    _mediaElement.Position = _mediaElement.NaturalDuration.TimeSpan - TimeSpan.FromMilliseconds(500);
                    _mediaElement.Pause();
                    break;
            }
        }

        private void _mediaElement_MediaOpened(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            try
            {
                // An exception thrown by a LoadDone handler is logged instead of escaping into the
                // UWP event.
                LoadDone?.Invoke(this, new EventArgs());
            }
            catch(Exception ex)
            {
                Common.Log(ex.Message);
            }
        }
    }
}
