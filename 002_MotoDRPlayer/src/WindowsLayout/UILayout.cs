using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WindowsLayout
{
    /// <summary>
    /// One panel's saved state: whether it is shown, and its size as a fraction of its area. Each
    /// layout gives the entries of its list their own meaning.
    /// </summary>
    class PanelInfo
    {
        public bool visible;
        public double size_percent;
    }

    class LayoutManager
    {
        /// <summary>
        /// The panels that the menu can show or hide, passed to UILayout.toggle.
        /// </summary>
        public enum ToggleItem
        {
            MAP,
            SUB,
            SPEED,
            GRAPH,
        }
    }

    /// <summary>
    /// Base of the three layouts. The main window assigns main, AppArea and the panel grids (and
    /// each layout's own areas and splitters) before load() and initUI(). The panels are shared by
    /// all layouts; each layout places them in its areas inside AppArea.
    /// </summary>
    abstract class UILayout
    {
        /// <summary>
        /// True until the first showSubIfNeed(). While it is true, arrange_controls shows SUB
        /// whatever was saved.
        /// </summary>
        public static bool is_first_time_init = true;

        public Moto_DR_Player.MainWindow main;
        public Grid AppArea;
        public Grid btnMAIN, btnMAP, btnSUB, btnLIST, btnSPEED, btnGRAPH;

        // What full_screen changed, so that unfull_screen can put it back. fullParent is null when
        // not in full screen.
        private Panel fullParent;
        private int fullIndex;
        private int fullRow, fullColumn, fullRowSpan, fullColumnSpan;
        private int barRow, barColumn, barRowSpan, barColumnSpan;
        private List<KeyValuePair<UIElement, Visibility>> fullHidden = new List<KeyValuePair<UIElement, Visibility>>();

        /// <summary>
        /// The override has already detached main.playBar from its area. btnMAIN is moved from its
        /// area into AppArea, spanning all of its rows and columns, every other child of AppArea
        /// is collapsed, and the play bar goes to btnMAIN's row 1 under the video.
        /// </summary>
        public virtual void full_screen()
        {
            fullParent = btnMAIN.Parent as Panel;
            fullIndex = fullParent.Children.IndexOf(btnMAIN);
            fullRow = Grid.GetRow(btnMAIN);
            fullColumn = Grid.GetColumn(btnMAIN);
            fullRowSpan = Grid.GetRowSpan(btnMAIN);
            fullColumnSpan = Grid.GetColumnSpan(btnMAIN);
            fullParent.Children.Remove(btnMAIN);

            fullHidden.Clear();
            foreach (UIElement c in AppArea.Children)
            {
                fullHidden.Add(new KeyValuePair<UIElement, Visibility>(c, c.Visibility));
                c.Visibility = Visibility.Collapsed;
            }
            AppArea.Children.Add(btnMAIN);
            Grid.SetRow(btnMAIN, 0);
            Grid.SetColumn(btnMAIN, 0);
            Grid.SetRowSpan(btnMAIN, System.Math.Max(1, AppArea.RowDefinitions.Count));
            Grid.SetColumnSpan(btnMAIN, System.Math.Max(1, AppArea.ColumnDefinitions.Count));

            barRow = Grid.GetRow(main.playBar);
            barColumn = Grid.GetColumn(main.playBar);
            barRowSpan = Grid.GetRowSpan(main.playBar);
            barColumnSpan = Grid.GetColumnSpan(main.playBar);
            btnMAIN.Children.Add(main.playBar);
            Grid.SetRow(main.playBar, 1);
            Grid.SetColumn(main.playBar, 0);
            Grid.SetRowSpan(main.playBar, 1);
            Grid.SetColumnSpan(main.playBar, 1);
        }

        /// <summary>
        /// The override has already put main.playBar back in its area. btnMAIN returns to its
        /// place in its area, the other children of AppArea get their visibility back, and the
        /// play bar gets back its grid position; the override then sets its row and column again.
        /// </summary>
        public virtual void unfull_screen()
        {
            if (fullParent == null)
            {
                return;
            }
            AppArea.Children.Remove(btnMAIN);
            Grid.SetRow(btnMAIN, fullRow);
            Grid.SetColumn(btnMAIN, fullColumn);
            Grid.SetRowSpan(btnMAIN, fullRowSpan);
            Grid.SetColumnSpan(btnMAIN, fullColumnSpan);
            fullParent.Children.Insert(System.Math.Min(fullIndex, fullParent.Children.Count), btnMAIN);
            fullParent = null;

            foreach (var h in fullHidden)
            {
                h.Key.Visibility = h.Value;
            }
            fullHidden.Clear();

            Grid.SetRow(main.playBar, barRow);
            Grid.SetColumn(main.playBar, barColumn);
            Grid.SetRowSpan(main.playBar, barRowSpan);
            Grid.SetColumnSpan(main.playBar, barColumnSpan);
        }

        /// <summary>
        /// Stores the panel sizes and visibility in this layout's setting and saves the settings.
        /// </summary>
        public abstract void save(bool with_serialize);
        /// <summary>
        /// Reads this layout's setting; bad or missing data keeps the defaults.
        /// </summary>
        public abstract void load();
        /// <summary>
        /// Builds AppArea's rows or columns and places the panels in this layout's areas.
        /// </summary>
        public abstract void initUI();
        /// <summary>
        /// Detaches the panels from this layout's areas, so that another layout can adopt them.
        /// </summary>
        public abstract void remove_child();
        public abstract void top_sized();
        public abstract void bot_sized();
        /// <summary>
        /// Restores the default sizes and rebuilds the layout.
        /// </summary>
        public abstract void reset();
        public abstract void arrange_controls();
        /// <summary>
        /// Applies SUB's saved visibility and ends the first-time init.
        /// </summary>
        public abstract void showSubIfNeed();
        public abstract void toggle_map(bool visible);
        public abstract void toggle_sub(bool visible);
        public abstract void toggle_speed(bool visible);
        public abstract void toggle_graph(bool visible);
        internal abstract void toggle(LayoutManager.ToggleItem toggle, bool visible);
    }
}
