/*
 * Groups the player's panel grids in one object: six PanelInfoGrid fields created up front,
 * panelRightTop left for callers to assign, and lists of bottom panels and their splitters.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static Moto_DR_Player.PanelInfoGrid;

namespace Moto_DR_Player.DraviLor
{
    class PanelHelper
    {
        public PanelInfoGrid panelGraph = new PanelInfoGrid();
        public PanelInfoGrid panelSpeed = new PanelInfoGrid();
        public PanelInfoGrid panelSub = new PanelInfoGrid();
        public PanelInfoGrid panelList = new PanelInfoGrid();
        public PanelInfoGrid panelMap = new PanelInfoGrid();
        public PanelInfoGrid panelMain = new PanelInfoGrid();
        /// <summary>
        /// Starts null; nothing here assigns it.
        /// </summary>
        public PanelInfoGrid panelRightTop;

        public List<PanelInfoGrid> bottomPanels = new List<PanelInfoGrid>();
        public List<GridSplitter> bottomSplitter = new List<GridSplitter>();
    }
}
