using System;
using System.Windows;

namespace Moto_DR_Player
{
    /// <summary>
    /// Starts the player: the splash plays its animation, then the main window takes over.
    /// </summary>
    public partial class App : Application
    {
        private SplashScreen splash;
        private MainWindow main;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            splash = new SplashScreen();
            splash.SplashEnded += Splash_SplashEnded;
            // The splash's own Loaded handler, attached in its constructor, runs first and sets
            // up the animation that animate() starts.
            splash.Loaded += delegate
            {
                try
                {
                    splash.animate();
                }
                catch (Exception x)
                {
                    Common.Log(x.Message);
                    Splash_SplashEnded(splash, EventArgs.Empty);
                }
            };
            splash.Show();
        }

        /// <summary>
        /// SplashEnded can come more than once, so the main window is made and shown only the first
        /// time. The splash cancels every Close, so it is ended by hiding it.
        /// </summary>
        private void Splash_SplashEnded(object sender, EventArgs e)
        {
            if (main != null)
            {
                return;
            }
            main = new MainWindow();
            splash.main = main;
            MainWindow = main;
            main.Show();
            splash.ForceClose = true;
            splash.Hide();
        }
    }
}
