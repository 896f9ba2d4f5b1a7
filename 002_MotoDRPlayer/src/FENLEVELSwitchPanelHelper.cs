/*
 * Lets the user drag one registered grid onto another to swap them. Pressing a grid paints its
 * Border red and captures the mouse on gridMain; moving paints the Border of each other visible
 * grid under the cursor green and clears it when the cursor is off; releasing resets every Border
 * and calls Exchanged when exactly two were coloured. dictDrag maps each grid to the Border that
 * shows its highlight. The constructor wires these events only when SUPPORT_EXCHANGE is true, and
 * drags from SpecialGrid never highlight ExcludeGrid and call MouseUpSpecial on release.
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

    public class FENLEVELSwitchPanelHelper
    {
        private Dictionary<Grid, Border> dictDrag;
        private Grid gridMain;
        private bool SUPPORT_EXCHANGE;
        private IMSCSwitchPanelHelper helper;
        private Brush redBrush = new SolidColorBrush(Color.FromArgb(255, 255, 000, 000));
        private Brush greenBrush = new SolidColorBrush(Color.FromArgb(255, 000, 255, 000));

        public Grid SpecialGrid { get; set; }
        public Grid ExcludeGrid { get; set; }

        /// <summary>
        /// Each handler is removed before it is added, so building a helper again on the same grids
        /// doesn't attach them twice.
        /// </summary>
        public FENLEVELSwitchPanelHelper(Grid gridMain, Dictionary<Grid, Border> dictDrag, IMSCSwitchPanelHelper helperIF)
        {
            if (!SUPPORT_EXCHANGE)
                return;
            helper = helperIF;
            this.dictDrag = dictDrag; this.gridMain = gridMain;
            gridMain.MouseUp -= GridMain_MouseUp;
            gridMain.MouseMove -= GridMain_MouseMove;

            gridMain.MouseUp += GridMain_MouseUp;
            gridMain.MouseMove += GridMain_MouseMove;

            foreach (Grid item in dictDrag.Keys)
            {
                item.MouseDown -= Item_MouseDown;
                item.MouseDown += Item_MouseDown;
            }
        }

        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    currentItem = sender as Grid;
                    // A sender that is not a key of dictDrag throws here, and the exception is
                    // logged.
                    dictDrag[currentItem].BorderBrush = redBrush;
                    isSpecialGrid = currentItem == SpecialGrid;
                    // Capture on gridMain sends later moves and the release there wherever the
                    // pointer goes.
                    gridMain.CaptureMouse();
                }
                else
                {
                    currentItem = null;
                }
            }
            catch(Exception ex)
            {
                Common.Log(ex.Message);
            }
        }
        /// <summary>
        /// Ends a pending drag by running the release logic with null arguments, which that handler
        /// never reads; this may also trigger an exchange.
        /// </summary>
        public void CancelCurrentState()
        {
            if (currentItem != null)
                GridMain_MouseUp(null, null);
        }

        private void GridMain_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed || currentItem == null)
                    return;
                foreach (var grid in dictDrag.Keys)
                {
                    if (grid != currentItem)
                    {
                        if (grid.Visibility != Visibility.Collapsed)
                        {
                            if (!isSpecialGrid || grid != ExcludeGrid)
                            {
                                // A hit at the cursor position in the grid's own coordinates means
                                // the pointer is over that grid.
                                var result = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
                                var border = dictDrag[grid];
                                if (result == null)
                                {
                                    border.BorderBrush = Brushes.Transparent;
                                }
                                else
                                {
                                    border.BorderBrush = greenBrush;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
        }

        Grid currentItem;
        bool isSpecialGrid;
        private void GridMain_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any non-transparent Border is the red source or a green target; only a count of
                // exactly two, one source and one target, causes a swap.
                List<Grid> exchangeList = new List<Grid>();
                foreach (var grid in dictDrag.Keys)
                {
                    var border = dictDrag[grid];
                    if (border.BorderBrush != Brushes.Transparent)
                    {
                        exchangeList.Add(grid);
                    }
                    border.BorderBrush = Brushes.Transparent;
                }
                gridMain.ReleaseMouseCapture();
                if (currentItem == SpecialGrid)
                {
                    helper.MouseUpSpecial();
                }
                currentItem = null;
                if (exchangeList.Count == 2)
                {
                    helper.Exchanged(exchangeList[0], exchangeList[1]);
                }
            }
            catch(Exception ex)
            {
                Common.Log(ex.Message);
            }
        }
        /// <summary>
        /// Callbacks for the owner: the swapped pair, and the release of a drag that started on
        /// SpecialGrid.
        /// </summary>
        public interface IMSCSwitchPanelHelper
        {
            void Exchanged(Grid left, Grid right);
            void MouseUpSpecial();
        }
    }
}
