/*
 * Covers the main window with a second window. Its canvas holds two grids placed over the main and
 * sub media areas and a popup placed above the play bar. The constructor sets fixed dark brushes
 * and hides the line layouts. Sync copies the main window's bounds and state, adding an offset,
 * and places the grids from the media elements' parent grids in main-window coordinates. Closing
 * this window closes the main window instead, unless ForceClose is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Moto_DR_Player.DraviLor
{
    /// <summary>
    /// Interaction logic for WhiteLineCover.xaml
    /// </summary>
    public partial class WhiteLineCover : Window
    {
        MainWindow main;
        Brush borderBrush;

        public bool isPrimaryScreen = false;
        public void detectPrimaryScreen(System.Windows.Forms.Screen screen)
        {
        }

        public void hideWhiteLine()
        {
            // Hides all five line layouts. The constructor and showWhiteLine both come through
            // here, so neither of them leaves the layouts shown.
            verticalLayout.Visibility = Visibility.Hidden;
            defaultLayout.Visibility = Visibility.Hidden;
            borHoriMain.Visibility = Visibility.Hidden;
            borHoriSub.Visibility = Visibility.Hidden;
            verticalSubLayout.Visibility = Visibility.Hidden;
        }

        public void showWhiteLine()
        {
            hideWhiteLine();
        }

        public WhiteLineCover(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            gridMainPlayer.Background = FENLEVELResizeWindow.TRANSPARENT_99_PERCENT_BRUSH;
            gridSubPlayer.Background = FENLEVELResizeWindow.TRANSPARENT_99_PERCENT_BRUSH;
            borderBrush = new SolidColorBrush(Color.FromRgb(21, 21, 21));
            changeBorderColor(borderBrush);


            // Each group shares one brush instance, assigned through its first element.
            verticalMainRight.Background = new SolidColorBrush(Color.FromRgb(21, 21, 21));
            verticalMainBot.Background = verticalMainRight.Background;
            defaultMainTop.Background = verticalMainRight.Background;
            defaultMainRight.Background = verticalMainRight.Background;


            verticalSubR.Background = new SolidColorBrush(Color.FromRgb(37, 37, 37));
            verticalSubT.Background = verticalSubR.Background;
            verticalSubB.Background = verticalSubR.Background;


            borHoriMain.BorderBrush = Brushes.Black;
            borHoriSub.BorderBrush = Brushes.Black;

            hideWhiteLine();
        }

        public void goNormal()
        {
            // Takes the main window's state and resize mode and hides itself; Sync returns early
            // while hidden.
            WindowState = main.WindowState;
            Visibility = Visibility.Hidden;
            ResizeMode = main.ResizeMode;
        }

        private void changeBorderColor(Brush bru)
        {
            verticalMainR.Background = bru;
            verticalMainB.Background = bru;
            verticalMainT.Background = bru;
            defaultMainR.Background = bru;
            defaultMainT.Background = bru;
            defaultMainB.Background = bru;
        }

        public void Sync(Point offset, WindowState state)
        {
            // There is nothing to place while hidden or while the main window is in full-screen
            // mode.
            if (Visibility == Visibility.Hidden || main._screenState.Is_Full_Screen_Mode)
            {
                return;
            }

            // Width or Height is NaN when the main window has no explicit size, and copying NaN
            // would give no usable bounds.
            if(double.IsNaN(main.Width) || double.IsNaN(main.Height))
            {
                return;
            }

            try
            {
                // Canvas coordinates match main-window coordinates because this window takes the
                // main window's bounds. The offset shifts only the window, not the grids.
                Left = main.Left + offset.X;
                Top = main.Top + offset.Y;
                Width = main.Width;
                Height = main.Height;
                WindowState = state;
                // Whichever media element sits in the main area goes under gridMainPlayer; the
                // other one goes under gridSubPlayer.
                var mediaElement = main.IsPlayerMainInMainArea ? main.mediaMain : main.mediaSub;
                var grid_main = mediaElement.Parent as Grid;
                if (grid_main == null)
                {
                    // A media element not hosted in a Grid stops the update here, so the sub grid
                    // and popup keep their last placement.
                    return;
                }
                // TransformToAncestor throws if main is not an ancestor of the grid, and the catch
                // below absorbs that.
                var topLeft = grid_main.TransformToAncestor(main).Transform(new Point(0, 0));

                Canvas.SetLeft(gridMainPlayer, topLeft.X);
                Canvas.SetTop(gridMainPlayer, topLeft.Y);
                gridMainPlayer.Width = mediaElement.ActualWidth;
                gridMainPlayer.Height = mediaElement.ActualHeight;


                mediaElement = !main.IsPlayerMainInMainArea ? main.mediaMain : main.mediaSub;
                var grid_sub = mediaElement.Parent as Grid;
                if (grid_sub == null)
                {
                    return;
                }
                topLeft = grid_sub.TransformToAncestor(main).Transform(new Point(0, 0));
                Canvas.SetLeft(gridSubPlayer, topLeft.X);
                Canvas.SetTop(gridSubPlayer, topLeft.Y);
                // The layouts hide the SUB panel around the grid, so the grid's own Visibility
                // stays Visible.
                gridSubPlayer.Visibility = grid_sub.IsVisible ? Visibility.Visible : Visibility.Hidden;
                // The width is rounded up, so 639.4 becomes 640, while the height is copied as is.
                gridSubPlayer.Width = Math.Ceiling(mediaElement.ActualWidth);
                gridSubPlayer.Height = mediaElement.ActualHeight;

                if (canvas.Children.Contains(mediaPopup))
                {
                    topLeft = main.playBar.TransformToAncestor(main).Transform(new Point(0, 0));
                    // Puts the popup above the play bar. For example, a bar top of 600 and a popup
                    // height of 120 give 480.
                    transPop.Y = topLeft.Y - mediaPopup.Height;
                }
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }

            return;
        }

        public void Sync()
        {
            // Uses no offset and the main window's current state.
            Sync(new Point(0, 0), main.WindowState);
        }

        public bool ForceClose { get; set; }

        protected override void OnClosing(CancelEventArgs e)
        {
            // With ForceClose set, the close goes ahead. Otherwise it is cancelled and the main
            // window is closed instead, through the static MainWindow.main rather than the stored
            // reference.
            if(ForceClose)
            {
                return;
            }
            e.Cancel = true;
            MainWindow.main.Close();
        }
    }
}
