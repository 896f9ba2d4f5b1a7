/*
 * Holds a grid panel together with its column definition, display order and width percentage.
 */
using System.Windows.Controls;

namespace Moto_DR_Player
{
    class PanelInfoGrid
    {
        public ColumnDefinition ColumnDefinition { get; set; }
        public int ColOrder { get; set; }
        public Grid Grid { get; set; }
        public double WidthPercent { get; set; }


        public void SwapWith(PanelInfoGrid right)
        {
        }
    }
}
