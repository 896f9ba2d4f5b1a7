/*
 * A WPF play-bar slider. A thumb ellipse moves over LineBorder, with a transparent twin,
 * ellipseInvisible, that takes the mouse, and coloured Border segments in gridBorder mark the time
 * ranges of FENLEVELVideo items: green for Manual, red for other non-None types. Pixel positions
 * and items (seconds) convert through _rate_Item_Screen, which UpdateFactor sets to TotalItem
 * divided by LineBorder's width. Hovering the bar asks sliderIF for a preview at the hovered time.
 * Clicks on the bar and presses or drags on the thumb move the thumb and report through sliderIF,
 * and a drag that leaves the control by more than a tolerance snaps back to where it began.
 */
namespace Moto_DR_Player
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Ink;
    using System.Windows.Input;

    using Microsoft.Win32;

    public partial class FENLEVELSliderPlayer : UserControl
    {
        /// <summary>
        /// Receives hover, click and drag callbacks; the mouse handlers call it without a null
        /// check, so it must be set before the control gets mouse input.
        /// </summary>
        public IMSCSliderPlayer_IF sliderIF { get; set; }
        private static Brush greenColor = Brushes.Green;
        private static Brush redColor = Brushes.Red;
        /// <summary>
        /// Thumb fill wherever no segment lies under the thumb, and the stroke while the pointer
        /// hovers the thumb.
        /// </summary>
        private static Brush defaultColor = new SolidColorBrush(Color.FromArgb(255, 63, 66, 200));

        /// <summary>
        /// Pixels the pointer may go beyond the control's bounds during a thumb drag before the
        /// drag counts as out of bound: x below -40 or above ActualWidth + 40, y below -80 or above
        /// ActualHeight + 80.
        /// </summary>
        const int DRAG_OUT_TOLERANCE_X = 40;
        const int DRAG_OUT_TOLERANCE_Y = 80;
        /// <summary>
        /// Subtracted from the pointer X so the thumb's centre, not its left edge, lands under the
        /// cursor: a click at x = 106.5 gives a left margin of 100.
        /// </summary>
        const double HALF_WIDTH_OF_THUMB = 6.5;

        /// <summary>
        /// Item and thumb margin captured at thumb press; check_cancel_drag restores both when a
        /// drag goes out of bound.
        /// </summary>
        double _currentItem_when_start_drag;
        double _ellipse_pos_when_start_drag;
        double _currentItem;
        /// <summary>
        /// Seconds (items) per pixel of LineBorder; every pixel-to-item conversion multiplies by it
        /// and every item-to-pixel one divides by it.
        /// </summary>
        double _rate_Item_Screen;
        double _ellipSize;
        double _areaWidth;
        /// <summary>
        /// Thumb left edge as a fraction of the movable width, so a resize can put the thumb back
        /// at the same relative place.
        /// </summary>
        double _ellipLeftPercent;
        double _moveableArea;
        /// <summary>
        /// Pointer X inside the thumb at press, subtracted during the drag so the thumb does not
        /// jump to put its left edge under the cursor.
        /// </summary>
        double _posDownX;
        bool _didPressEllipse;
        bool _didDragEllipse;
        bool _isDragOutOfBound;

        public double TotalItem { get; set; }
        public double CurrentItem
        {
            get
            {
                return _currentItem;
            }
        }

        /// <summary>
        /// While set, most mouse handlers return at once; temBrush keeps the bar background to
        /// restore when the flag is cleared.
        /// </summary>
        bool temporary_disable = false;
        Brush temBrush;

        /// <summary>
        /// Last list given to ShowColor, reused when TemporaryDisable(false) rebuilds the segments.
        /// </summary>
        List<FENLEVELVideo> videos;

        /// <summary>
        /// In full screen a -6 bottom margin pulls the bar down by six pixels.
        /// </summary>
        public void FullScreen(bool full)
        {
            if (full)
            {
                gridMain.Margin = new Thickness(0, 0, 0, -6);
            }
            else
            {
                gridMain.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Thumb events go to the invisible ellipse, press/move/release/leave to parentGrid, and
        /// only MouseEnter to gridMain.
        /// </summary>
        public FENLEVELSliderPlayer()
        {
            InitializeComponent();

            ellipseInvisible.MouseDown += Ellipse_MouseDown;
            ellipseInvisible.MouseMove += Ellipse_MouseMove;
            ellipseInvisible.MouseUp += Ellipse_MouseUp;
            ellipseInvisible.MouseEnter += EllipseInvisible_MouseEnter;
            ellipseInvisible.MouseLeave += EllipseInvisible_MouseLeave;
            SizeChanged += FENLEVELSliderPlayer_SizeChanged;
            this.parentGrid.MouseUp += GridMain_MouseUp;
            this.parentGrid.MouseDown += GridMain_MouseDown;
            this.parentGrid.MouseMove += GridMain_MouseMove;
            this.parentGrid.MouseLeave += GridMain_MouseLeave;

            gridMain.MouseEnter += GridMain_MouseEnter;
        }

        public void EnableSlider()
        {
            this.LineBorder.Background = this.Resources["DefaultThumbColor"] as SolidColorBrush;
        }
        /// <summary>
        /// Greys the bar, moves the thumb to the left end and removes all segments, but sets no
        /// flag, so the mouse handlers stay active.
        /// </summary>
        public void DisableSlider()
        {
            this.LineBorder.Background = this.Resources["DisableThumbColor"] as SolidColorBrush;
            this.ellipse.Fill = LineBorder.Background;
            this.ellipse.Stroke = Brushes.White;
            gridBorder.Children.Clear();
            UpdateEllipseMargin(new Thickness(0));
        }
        /// <summary>
        /// True saves the background, greys the bar, parks the thumb at the left and clears
        /// segments; false restores the saved background and rebuilds segments from the stored
        /// videos.
        /// </summary>
        public void TemporaryDisable(bool disable)
        {
            temporary_disable = disable;
            if (temporary_disable)
            {
                temBrush = this.LineBorder.Background;
                this.LineBorder.Background = this.Resources["DisableThumbColor"] as SolidColorBrush;
                this.ellipse.Fill = LineBorder.Background;
                this.ellipse.Stroke = Brushes.White;
                Thickness mar = this.ellipse.Margin;
                mar.Left = 0;
                this.ellipse.Margin = mar;
                gridBorder.Children.Clear(); // remove content
            }
            else
            {
                this.LineBorder.Background = temBrush;
                this.ShowColor(videos);
            }
        }

        void EllipseInvisible_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (temporary_disable)
                    return;
                UpdateThumbColor();
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
        }
        /// <summary>
        /// Picks the fill from the segment under the thumb's left edge; used when the pointer
        /// leaves the thumb to undo the white hover look.
        /// </summary>
        void UpdateThumbColor()
        {
            Brush brushThumb = GetThumbColor(ellipse.Margin.Left);
            if (brushThumb != ellipse.Fill)
                ellipse.Fill = brushThumb;
            ellipse.Stroke = Brushes.White;
        }
        /// <summary>
        /// Hover look is white fill with a blue stroke; UpdateItem skips recolouring while the fill
        /// is white, so the hover look survives playback updates.
        /// </summary>
        void EllipseInvisible_MouseEnter(object sender, MouseEventArgs e)
        {
            if (temporary_disable)
                return;
            this.ellipse.Fill = Brushes.White;
            this.ellipse.Stroke = defaultColor;
        }
        /// <summary>
        /// Rebuilds one Border per video whose type is not None, tagging each with its video;
        /// widthOfBorder is resized to match the new children before the geometry is computed.
        /// </summary>
        public void ShowColor(List<FENLEVELVideo> videos)
        {
            this.videos = videos;
            gridBorder.Children.Clear(); // remove content
            Style borStyle = this.Resources["BorderStyle"] as Style;
            Border bor;
            foreach (FENLEVELVideo video in videos)
            {
                if (video.VideoType == VideoType.None) continue;
                bor = new Border();
                gridBorder.Children.Add(bor);
                bor.Background = video.VideoType == VideoType.Manual ? greenColor : redColor;
                bor.Style = borStyle;
                bor.Tag = video;
            }
            // Indexed like gridBorder.Children, giving GetThumbColor a width before layout has set
            // ActualWidth.
            widthOfBorder = new double[gridBorder.Children.Count];
            BuildWidthOfBorder();
            UpdateThumbColor();
        }

        double[] widthOfBorder;

        /// <summary>
        /// Places each segment from its video's times using the rate from the last UpdateFactor
        /// call. With 0.5 s per pixel, a video from 10 s to 30 s gets left margin 20 and width 40.
        /// </summary>
        void BuildWidthOfBorder()
        {
            int count = gridBorder.Children.Count;
            double width, left;
            FENLEVELVideo vid;
            Thickness mar; Border bor;
            for (int index = 0; index < count; index++)
            {
                bor = gridBorder.Children[index] as Border;
                if (bor != null && bor.Tag != null)
                {
                    vid = bor.Tag as FENLEVELVideo;
                    width = (vid.EndAt - vid.StartAt).TotalSeconds / _rate_Item_Screen;
                    bor.Width = width;
                    widthOfBorder[index] = width;

                    left = vid.StartAt.TotalSeconds;
                    mar = bor.Margin;
                    mar.Left = left / _rate_Item_Screen;
                    bor.Margin = mar;
                }
            }

        }

        /// <summary>
        /// Scans segments from last to first and stops at the first whose left edge is at or before
        /// the thumb. A thumb in [left, right) takes that segment's colour; past its right end it
        /// gets the default colour, except when that right end is the end of the whole bar. Values
        /// are rounded to 6 decimals so tiny floating-point differences don't flip the comparisons.
        /// With left 20 and width 40, position 59.9 is coloured and 60 is default unless 60 equals
        /// TotalItem / rate.
        /// </summary>
        Brush GetThumbColor(double posOfThumb)
        {
            int count = gridBorder.Children.Count;
            posOfThumb = Math.Round(posOfThumb, 6);
            Border bor;
            double curLeft;
            double TotalItemPixel = Math.Round(this.TotalItem / _rate_Item_Screen, 6);
            for (int index = count - 1; index >= 0; index--)
            {
                bor = (Border)gridBorder.Children[index];
                curLeft = bor.Margin.Left;
                if (posOfThumb >= Math.Round(curLeft, 6))
                {
                    // ActualWidth is 0 until layout runs, so the width computed in
                    // BuildWidthOfBorder is used then.
                    double right = Math.Round(((bor.ActualWidth == 0 ? widthOfBorder[index] : bor.ActualWidth) + curLeft), 6);
                    if (posOfThumb < right)
                        return bor.Background;
                    else
                    {
                        if (right == TotalItemPixel && posOfThumb <= right)
                            return bor.Background;
                        else return FENLEVELSliderPlayer.defaultColor;
                    }
                }
            }
            return FENLEVELSliderPlayer.defaultColor;
        }

        void GridMain_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (temporary_disable)
                    return;
                // With the pointer at x = 106.5 and 0.5 s per pixel, posX is 100 and the preview
                // is requested at 50 s.
                var posX = e.GetPosition(this).X - HALF_WIDTH_OF_THUMB;
                var newItem = _rate_Item_Screen * posX;
                // double.MinValue goes as the third argument here, while the out-of-bound path in
                // MouseDidMove passes the thumb's centre pixel.
                sliderIF.Slider_RequestThumb(this, TimeSpan.FromSeconds(newItem), double.MinValue);
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
        }

        void GridMain_MouseLeave(object sender, MouseEventArgs e)
        {
            if (temporary_disable)
                return;
            sliderIF.Slider_EndThumb(this);
        }

        void GridMain_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (temporary_disable)
                    return;
                // After a drag has snapped back out of bound, hover previews stop until the
                // release clears the flag.
                if (_isDragOutOfBound)
                    return;
                var posX = e.GetPosition(this).X - HALF_WIDTH_OF_THUMB;
                var newItem = _rate_Item_Screen * posX;
                var newTimeSpan = TimeSpan.FromSeconds(newItem);
                sliderIF.Slider_RequestThumb(this, newTimeSpan, double.MinValue);      
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
        }

        /// <summary>
        /// Moves the thumb to an item set from outside; ignored while the thumb is pressed so it
        /// doesn't fight a drag. With TotalItem 300 and a 600 px bar the rate is 0.5, so item 150
        /// puts the left edge at 300, clamped to [0, movable width].
        /// </summary>
        public void UpdateItem(double newItem)
        {
            if (_didPressEllipse)
                return;
            UpdateFactor();
            Thickness thin = ellipse.Margin;
            thin.Left = newItem / _rate_Item_Screen;
            if (thin.Left < 0)
            {
                thin.Left = 0;
            }
            if (thin.Left > _moveableArea)
            {
                thin.Left = _moveableArea;
            }
            if (ellipse.Fill != Brushes.White)
            {
                Brush brushThumb = GetThumbColor(thin.Left);
                if (brushThumb != ellipse.Fill)
                    ellipse.Fill = brushThumb;
            }

            UpdateEllipseMargin(thin);
            ChangeCurrentToNewItem(thin.Left, newItem);
        }

        /// <summary>
        /// -1 means no left press on the bar is waiting for its release.
        /// </summary>
        double _gridDownX = -1;

        /// <summary>
        /// Only records where the press happened; the thumb jumps on release in GridMain_MouseUp.
        /// </summary>
        void GridMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (temporary_disable)
                return;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                _gridDownX = e.GetPosition(gridMain).X;
            }
        }

        void GridMain_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Cleared before the disable check so a drag ended while disabled doesn't keep hover
            // previews blocked.
            _isDragOutOfBound = false;

            if (temporary_disable)
                return;
            if (_gridDownX != -1)
            {
                Common.Log("GridMain_MouseLeftUp");
                double downNewX = e.GetPosition(this).X;
                this.drag_to(downNewX);
            }
            _gridDownX = -1;
        }

        /// <summary>
        /// Clamps the release X to a thumb left margin and converts it to an item. If the item
        /// changed it is stored, and the thumb is moved only when Slider_Clicked returns true; if
        /// unchanged, the margin is set anyway.
        /// </summary>
        private void drag_to(double downNewX)
        {
            Thickness thin = ellipse.Margin;
            thin.Left = downNewX - HALF_WIDTH_OF_THUMB;
            if (thin.Left < 0)
            {
                thin.Left = 0;
            }
            if (thin.Left > _moveableArea)
            {
                thin.Left = _moveableArea;
            }
            double newItem = _rate_Item_Screen * thin.Left;
            if (newItem != CurrentItem)
            {
                this.ChangeCurrentToNewItem(thin.Left, newItem);
                if (sliderIF.Slider_Clicked(this))
                {
                    this.UpdateEllipseMargin(thin);
                    return;
                }
            }
            else
            {
                this.UpdateEllipseMargin(thin);
            }
        }

        /// <summary>
        /// Recomputes the rate for the new width, puts the thumb back at its stored fraction and
        /// re-lays out the segments with the new rate.
        /// </summary>
        void FENLEVELSliderPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateFactor();
            Thickness thin = ellipse.Margin;
            thin.Left = _ellipLeftPercent * _moveableArea;
            UpdateEllipseMargin(thin);
            BuildWidthOfBorder();
        }

        void Ellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Drag flags are read and cleared before any early return so they can't carry over to
            // the next press.
            bool didDragEllipse = _didDragEllipse;
            _didDragEllipse = false;

            bool isDragOutOfBound = _isDragOutOfBound;
            _isDragOutOfBound = false;

            if (temporary_disable)
            {
                // The press still ends, so capture is freed and UpdateItem is not blocked later.
                Mouse.Capture(null);
                _didPressEllipse = false;
                return;
            }
            e.Handled = true;
            Mouse.Capture(null);
            Console.WriteLine("Ellipse_MouseUp");
            if (!_didPressEllipse)
                return;
            _didPressEllipse = false;
            // A press and release without movement is treated as a click at the release point.
            if (!didDragEllipse)
            {
                double downNewX = e.GetPosition(this).X;
                this.drag_to(downNewX);
            }
            sliderIF.Slider_DragEnd(this, isDragOutOfBound);
        }

        /// <summary>
        /// Returns true while the pointer is outside the tolerance box. needUpdate is true only on
        /// the move that first leaves it, when the start item and thumb margin are restored; later
        /// moves outside return true with needUpdate false, and coming back inside clears the
        /// out-of-bound flag.
        /// </summary>
        bool check_cancel_drag(double pos_x, double pos_y, ref bool needUpdate)
        {
            bool didOutOfScreen = false;
            if (pos_x < -DRAG_OUT_TOLERANCE_X)
                didOutOfScreen = true;

            if (!didOutOfScreen && pos_x > this.ActualWidth + DRAG_OUT_TOLERANCE_X)
                didOutOfScreen = true;
            if (!didOutOfScreen && pos_y < -DRAG_OUT_TOLERANCE_Y)
                didOutOfScreen = true;
            if (!didOutOfScreen && pos_y > this.ActualHeight + DRAG_OUT_TOLERANCE_Y)
                didOutOfScreen = true;
            if (didOutOfScreen)
            {
                if (_isDragOutOfBound)
                {
                    needUpdate = false;
                    return didOutOfScreen;
                }
                needUpdate = true;
                _isDragOutOfBound = true;
                Thickness thin = ellipse.Margin;
                thin.Left = _ellipse_pos_when_start_drag;

                if (thin.Left < 0)
                {
                    thin.Left = 0;
                }
                if (thin.Left > _moveableArea)
                {
                    thin.Left = _moveableArea;
                }
                Console.WriteLine("OUT OF SCREEN");
                ChangeCurrentToNewItem(thin.Left, _currentItem_when_start_drag);
                UpdateEllipseMargin(thin);
            }
            else
            {
                _isDragOutOfBound = false;
            }
            return didOutOfScreen;
        }

        void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            if (temporary_disable)
                return;
            // Acts only while the left button is held and the press began on the thumb.
            if (e.LeftButton != MouseButtonState.Pressed || !_didPressEllipse)
                return;
            this.MouseDidMove(e);
        }

        void MouseDidMove(MouseEventArgs e)
        {
            double posX = e.GetPosition(this).X;

            Thickness thin = ellipse.Margin;

            _didDragEllipse = true;

            var posInMainGrid = e.GetPosition(this);
            bool didCancel = false;
            bool isCancel = check_cancel_drag(posInMainGrid.X, posInMainGrid.Y, ref didCancel);
            if (isCancel)
            {
                // Only the move that first leaves the bounds reports the restored position and
                // asks for a preview at the thumb's centre pixel.
                if (didCancel)
                {
                    ChangeCurrentToNewItem(ellipse.Margin.Left, _currentItem);
                    sliderIF.Slider_DragContinue(this);
                    sliderIF.Slider_RequestThumb(this, TimeSpan.FromSeconds(_currentItem), ellipse.Margin.Left + ellipse.ActualWidth / 2);
                }
                return;
            }

            // Pressing 4 px into the thumb and moving the pointer to x = 204 gives a left margin
            // of 200.
            thin.Left = posX - _posDownX;
            if (thin.Left < 0)
            {
                thin.Left = 0;
            }
            if (thin.Left > _moveableArea)
            {
                thin.Left = _moveableArea;
            }
            UpdateEllipseMargin(thin);

            var newItem = _rate_Item_Screen * thin.Left;
            // sliderIF hears DragContinue only when the item actually changed.
            if (newItem != CurrentItem)
            {
                this.ChangeCurrentToNewItem(thin.Left, newItem);
                sliderIF.Slider_DragContinue(this);
            }
        }

        void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _didDragEllipse = false;
            if (temporary_disable)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            Common.Log("Ellipse_MouseDown");
            // Snapshot used to undo the drag if the pointer later leaves the tolerance box.
            this._currentItem_when_start_drag = this._currentItem;

            this._ellipse_pos_when_start_drag = ellipse.Margin.Left;

            this._isDragOutOfBound = false;

            this._didPressEllipse = true;
            e.Handled = true;
            this._posDownX = e.GetPosition(this.ellipse).X;
            // Capturing on the invisible ellipse sends later moves and the release to its handlers
            // even when the pointer leaves the thumb.
            Mouse.Capture(this.ellipseInvisible);
            sliderIF.Slider_DragStart(this);
            UpdateFactor();
        }

        /// <summary>
        /// Both ellipses get the same margin so the hit area stays on the visible thumb.
        /// </summary>
        void UpdateEllipseMargin(Thickness thickness)
        {
            ellipse.Margin = thickness;
            ellipseInvisible.Margin = thickness;
        }

        /// <summary>
        /// Clamps the item to [0, TotalItem]; the left margin is not clamped here, so callers clamp
        /// it first.
        /// </summary>
        void ChangeCurrentToNewItem(double left, double newItem)
        {
            _currentItem = Math.Min(newItem, TotalItem);
            _currentItem = Math.Max(_currentItem, 0);
            _ellipLeftPercent = left / _moveableArea;
        }

        /// <summary>
        /// Reads LineBorder's width; a zero width becomes 1 and a zero rate becomes 1 to avoid
        /// dividing by zero, so before layout or with TotalItem 0 one pixel maps to one item.
        /// </summary>
        void UpdateFactor()
        {
            _areaWidth = LineBorder.ActualWidth;
            _ellipSize = ellipse.ActualWidth;
            _moveableArea = getMoveableArea();
            if (_moveableArea == 0) _moveableArea = 1;
            _rate_Item_Screen = TotalItem / _moveableArea;
            if (_rate_Item_Screen == 0)
                _rate_Item_Screen = 1;
        }

        double getMoveableArea()
        {
            return _areaWidth;
        }
    }
}
