/*
 * Lets the user resize this window by dragging any of four edge borders, then passes the final
 * rectangle to the main window and its overlay. A press on a border starts a drag, each move
 * resizes this window live, and the release syncs the other two windows once. The shared fields
 * oldPos and borderDownPosition carry a drag from the down handler to the move and up handlers.
 * Left and top drags move the window's origin as well as its size, while right and bottom drags
 * only change size. All four borders share one release handler, and every handler ignores input
 * while SuspendEvent is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Moto_DR_Player.DraviLor
{
    /// <summary>
    /// Interaction logic for FENLEVELResizeWindow.xaml
    /// </summary>
    public partial class FENLEVELResizeWindow : Window
    {
        /// <summary>
        /// Alpha 1 of 255 keeps the borders almost invisible while they still hold a real brush.
        /// WhiteLineCover uses this brush too.
        /// </summary>
        public static Brush TRANSPARENT_99_PERCENT_BRUSH = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
        public static Brush ACTIVE_BORDER_BRUSH = new SolidColorBrush(Color.FromArgb(160, 30, 30, 30));

        MainWindow main;
        FENLEVELOverLay overLay;
        /// <summary>
        /// When true, every mouse handler here returns at once, including the release.
        /// </summary>
        public bool SuspendEvent { get; set; }

        /// <summary>
        /// Cursor position relative to this window at the press. Right and bottom drags move it
        /// forward as they go.
        /// </summary>
        Point borderDownPosition;
        /// <summary>
        /// The value int.MinValue means no drag is in progress. A press stores the starting Left,
        /// Top, Width or Height here.
        /// </summary>
        double oldPos = int.MinValue;

        /// <summary>
        /// No edge drag lets the width or height fall below 506.
        /// </summary>
        const double MIN_WIDTH = 506;
        const double MIN_HEIGHT = 506;
        public FENLEVELResizeWindow(MainWindow main, FENLEVELOverLay overLay)
        {
            InitializeComponent();
            setBorderColor(TRANSPARENT_99_PERCENT_BRUSH);
            this.main = main;
            this.overLay = overLay;
            leftBorder.MouseDown += LeftBorder_MouseDown;
            leftBorder.MouseMove += LeftBorder_MouseMove;
            leftBorder.MouseUp += LeftBorder_MouseUp;

            topBorder.MouseDown += TopBorder_MouseDown;
            topBorder.MouseMove += TopBorder_MouseMove;
            // One release handler ends a drag on every border.
            topBorder.MouseUp += LeftBorder_MouseUp;      
            
            rightBorder.MouseDown += RightBorder_MouseDown;
            rightBorder.MouseMove += RightBorder_MouseMove;
            rightBorder.MouseUp += LeftBorder_MouseUp;
            
            botBorder.MouseDown += BotBorder_MouseDown;
            botBorder.MouseMove += BotBorder_MouseMove;
            botBorder.MouseUp += LeftBorder_MouseUp;
        }

        private void setBorderColor(Brush brush)
        {
            leftBorder.BorderBrush = brush;
            topBorder.BorderBrush = brush;
            rightBorder.BorderBrush = brush;
            botBorder.BorderBrush = brush;
        }
        private void SyncMain()
        {
            Console.WriteLine("SyncMain Start");
            // Raised around both moves so the main window's own move handling does not move this
            // resize window back mid-update.
            main.SuspendSyncOverlay = true;
            // Both windows get the same rectangle: this window inset by 3 on each side, so 6 comes
            // off the width and height, converted with main.PosFromDPI and cast to int. For
            // example, Left 100 and Width 806 give x 103 and width 800 before conversion.
            Native.SetWindowPos(main.hwnd, 0, (int)main.PosFromDPI(this.Left + 3), (int)main.PosFromDPI(this.Top + 3), (int)main.PosFromDPI(this.Width -6), (int)main.PosFromDPI(this.Height - 6),0);
            Native.SetWindowPos(overLay.hwnd, 0, (int)main.PosFromDPI(this.Left + 3), (int)main.PosFromDPI(this.Top + 3), (int)main.PosFromDPI(this.Width - 6), (int)main.PosFromDPI(this.Height - 6), 0);
            main.SuspendSyncOverlay = false;
            Console.WriteLine("SyncMain End");
        }
        /// <summary>
        /// Ends a drag by restoring the idle borders, releasing capture, clearing the sentinel and
        /// syncing the other windows. The other windows therefore follow only at the end of a drag,
        /// not on every move. A release with no drag in progress does nothing.
        /// </summary>
        private void LeftBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(oldPos == int.MinValue || SuspendEvent)
            {
                return;
            }
            setBorderColor(TRANSPARENT_99_PERCENT_BRUSH);
            Mouse.Capture(null);
            oldPos = int.MinValue;
            SyncMain();
        }

        private void LeftBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if(oldPos == int.MinValue || e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            // The grab point is not updated because the left edge follows the cursor, so the
            // cursor keeps its offset in window coordinates. For example, Left 100, Width 800,
            // grab x 2 and cursor x 52 give delta 50, Left 150 and Width 750.
            Point curPoint = e.GetPosition(this);
            double delta = curPoint.X - borderDownPosition.X;
            double newLeft = this.Left + delta;
            double newWidth = this.Width - delta;
            // Clamping pins the right edge. With Left 100, Width 800 and delta 400, right is 900,
            // so Width becomes 506 and Left becomes 394.
            if(newWidth < MIN_WIDTH)
            {
                double right = this.Left + this.Width;
                newWidth = MIN_WIDTH;
                newLeft = right - newWidth;
            }
            this.Left = newLeft;
            this.Width = newWidth;
        }

        private void LeftBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            // Capture keeps move events going to the border after the cursor leaves its thin
            // strip.
            Mouse.Capture(this.leftBorder);
            oldPos = Left;
            borderDownPosition = e.GetPosition(this);
            this.setBorderColor(ACTIVE_BORDER_BRUSH);
            // Every border turns active, then the opposite one is reset, so the grabbed edge and
            // its two neighbours stay highlighted.
            this.rightBorder.BorderBrush = TRANSPARENT_99_PERCENT_BRUSH;
        }

        private void TopBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (oldPos == int.MinValue || e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            // As for the left edge, clamping pins the bottom edge at MIN_HEIGHT.
            Point curPoint = e.GetPosition(this);
            double delta = curPoint.Y - borderDownPosition.Y;
            double newTop = this.Top + delta;
            double newHeight = this.Height - delta;
            if(newHeight < MIN_HEIGHT)
            {
                double bottom = this.Top + this.Height;
                newHeight = MIN_HEIGHT;
                newTop = bottom - newHeight;
            }
            this.Top = newTop;
            this.Height = newHeight;
        }

        private void TopBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            Mouse.Capture(this.topBorder);
            oldPos = Top;
            borderDownPosition = e.GetPosition(this);
            this.setBorderColor(ACTIVE_BORDER_BRUSH);
            this.botBorder.BorderBrush = TRANSPARENT_99_PERCENT_BRUSH;
        }

        private void RightBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if(oldPos == int.MinValue || e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            Point curPoint = e.GetPosition(this);
            // The left edge stays put, so the grab point is advanced to the cursor after each
            // step. For example, Width 800, grab x 798 and cursor x 810 give Width 812 and a new
            // grab x of 810.
            double delta = curPoint.X - borderDownPosition.X;
            double cWidth = this.Width + delta;
            // Below the minimum, the grab point is set to MIN_WIDTH and the width is held at 506.
            if(cWidth < MIN_WIDTH)
            {
                borderDownPosition.X = borderDownPosition.X - (borderDownPosition.X - MIN_WIDTH);
                if(borderDownPosition.X < MIN_WIDTH)
                {
                    borderDownPosition.X = MIN_WIDTH;
                }
                cWidth = MIN_WIDTH;
            }
            else
            {
                borderDownPosition.X = curPoint.X;
            }

            this.Width = cWidth;
        }

        private void RightBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            Mouse.Capture(this.rightBorder);
            oldPos = Width;
            borderDownPosition = e.GetPosition(this);
            this.setBorderColor(ACTIVE_BORDER_BRUSH);
            this.leftBorder.BorderBrush = TRANSPARENT_99_PERCENT_BRUSH;
        }

        private void BotBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (oldPos == int.MinValue || e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            Point curPoint = e.GetPosition(this);
            // Grab point is advanced after each step and held at MIN_HEIGHT, as for the right
            // edge.
            double delta = curPoint.Y - borderDownPosition.Y;
            double cHeight = this.Height + delta;
            if(cHeight < MIN_HEIGHT)
            {
                borderDownPosition.Y = MIN_HEIGHT;
                cHeight = MIN_HEIGHT;
            }
            else
            {
                borderDownPosition.Y = curPoint.Y;
            }
            this.Height = cHeight;
        }

        private void BotBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || SuspendEvent)
            {
                return;
            }
            Mouse.Capture(this.botBorder);
            oldPos = Height;
            borderDownPosition = e.GetPosition(this);
            this.setBorderColor(ACTIVE_BORDER_BRUSH);
            this.topBorder.BorderBrush = TRANSPARENT_99_PERCENT_BRUSH;
        }
    }
}
