/*
 * Window laid over the main player window, with its focus and lifetime tied to that window. The
 * constructor stores itself in the static overLay field and paints its grid and border with
 * FENLEVELResizeWindow's 99 percent transparent brush. Once loaded, it records its native handle.
 * While allowActive is false, any activation hands focus straight back to the main window. Closing
 * it closes the main window instead, unless ForceClose is set.
 */
using Moto_DR_Player.DraviLor;
using System;
using System.Windows;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;


namespace Moto_DR_Player
{
    /// <summary>
    /// Interaction logic for FENLEVELOverLay.xaml
    /// </summary>
    public partial class FENLEVELOverLay : Window
    {
        public MainWindow mainWin;

        public IntPtr hwnd;
        public static FENLEVELOverLay overLay;
        public bool allowActive = true;
        public FENLEVELOverLay(MainWindow main)
        {
            InitializeComponent();
            // Each new instance replaces the previous one in this static field.
            overLay = this;
            this.Loaded += FENLEVELOverLay_Loaded;
            mainWin = main;



            gridMainPlayer.Background = FENLEVELResizeWindow.TRANSPARENT_99_PERCENT_BRUSH;
            borderSub.Background = FENLEVELResizeWindow.TRANSPARENT_99_PERCENT_BRUSH;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }
        private void FENLEVELOverLay_Loaded(object sender, RoutedEventArgs e)
        {
            // EnsureHandle creates the Win32 handle if it does not exist yet, so hwnd is filled in
            // by the time Loaded runs.
            hwnd = new WindowInteropHelper(this).EnsureHandle();
        }

        public void hideBorderBlack()
        {

        }

        protected override void OnActivated(EventArgs e)
        {
            if (!allowActive)
            {
                MainWindow.main.Activate();
            }
            base.OnActivated(e);
        }


        public void DisAllowResize()
        {

        }

        public void AllowResize()
        {

        }
        internal void UpdateSize(double actualWidth, double actualHeight)
        {

        }

        internal void UpdatePos(double v1, double v2)
        {

        }

        public bool ForceClose { get; set; } = false;
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (ForceClose)
            {
                return;
            }
            // Cancels this close and closes the main window instead; when ForceClose is true, the
            // method returns early and the close goes ahead.
            e.Cancel = true;
            MainWindow.main.Close();
        }

        internal void ShowBorder(bool v)
        {

        }
    }
}
