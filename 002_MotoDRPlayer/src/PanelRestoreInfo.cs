/*
 * Serializable layout record for restoring a panel: width percentage, visibility, index and grid
 * identifier string; IsAbsolute defaults to true.
 */
using System;

namespace Moto_DR_Player
{
    [Serializable]
    class PanelRestoreInfo
    {
        public bool IsAbsolute { get; set; } = true;
        public double WidthPercent { get; set; }
        public bool Visible { get; set; }
        public int Index { get; set; }
        public string Grid { get; set; }
    }
}
