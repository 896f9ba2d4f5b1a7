/*
 * Splash window that plays an opening GIF through a FENLEVEL_GIFAnimator placed in the host
 * control once the window has loaded. SplashEnded is raised when that animation finishes, when the
 * window loses focus, when a close is attempted and from opening_AnimationCompleted, so a
 * subscriber may receive it more than once. Closing is always cancelled, which leaves hiding or
 * disposing the window to the SplashEnded handler.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using WeltaLor;

namespace Moto_DR_Player
{
    /// <summary>
    /// SplashScreen.xaml 的互動邏輯
    /// </summary>
    public partial class SplashScreen : Window
    {
        private FENLEVEL_GIFAnimator gif;
        public System.Windows.Interop.WindowInteropHelper hwnd = null;
        public MainWindow main = null;

        public event EventHandler SplashEnded;

        public SplashScreen()
        {
            InitializeComponent();
            this.Loaded += SplashScreen_Loaded;
        }

        private void SplashScreen_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                gif = new FENLEVEL_GIFAnimator();
                // The GIF path is relative to the startup folder. If loading fails, the error is
                // only logged, the host stays empty, and SplashEnded then comes only from focus
                // loss, closing or opening_AnimationCompleted.
                gif.InitImage(System.Drawing.Image.FromFile(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Images/OpeningAnimation.gif")));
                gif.AnimeCompleted += Gif_AnimeCompleted;
                host.Child = gif;
            }
            catch (Exception x)
            {
                Common.Log(x.Message);
            }
        }

        private void Gif_AnimeCompleted(object sender, EventArgs e)
        {
            Common.runOnUIThread(delegate
                  {
                      SplashEnded?.Invoke(this, new EventArgs());
                       // Force a garbage collection to release resources
                       GC.Collect();
                   });
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Exceptions from window creation and from Show are logged rather than rethrown, so a
            // failing splash does not halt startup.
            try
            {
                base.OnSourceInitialized(e);
            }
            catch (Exception x)
            {
                Common.Log(x.Message);
            }
        }

        public new void Show()
        {
            try
            {
                base.Show();
            }
            catch (Exception x)
            {
                Common.Log(x.Message);
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            try
            {
                SplashEnded?.Invoke(this, new EventArgs());
                base.OnLostFocus(e);
            }
            catch (Exception x)
            {
                Common.Log(x.Message);
            } 
        }

        public bool ForceClose { set; get; }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Every close request is cancelled and turned into a SplashEnded signal instead.
                e.Cancel = true;
                SplashEnded?.Invoke(this, new EventArgs());
            }
            catch (Exception x)
            {
                Common.Log(x.Message);
            }
        }

        private void opening_AnimationLoaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the gif created in SplashScreen_Loaded, so call this only after the window has
        /// loaded and the GIF was read successfully.
        /// </summary>
        internal void animate()
        {
            this.gif.StartAnimate();
        }

        private void opening_AnimationCompleted(object sender, RoutedEventArgs e)
        {
            Common.runOnUIThread(delegate
                {
                    SplashEnded?.Invoke(this, new EventArgs());
                });
        }
    }
}
