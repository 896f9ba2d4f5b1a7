/*
 * Arranges the player's panels in a horizontal layout. A top grid holds the main and sub views
 * side by side with the play bar beneath them. A bottom grid holds the list, speed, map and graph
 * panels in columns separated by 4-pixel splitters. Each panel's visibility and size fraction live
 * in panelInfos; load fills them from a Base64 setting, and save recomputes them from actual sizes
 * and writes them back. initUI rebuilds the four AppArea rows and repopulates both grids, and
 * arrange_controls applies the fractions once top_sized and bot_sized have both reported, using
 * toggle_visible to match bottom columns to the visible panels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WindowsLayout {
    class UILayoutHorizontal : UILayout {
        /// <summary>
        /// Ties one bottom-area panel to its column, its trailing splitter and that splitter's
        /// column, so toggle_visible can add or remove them together; the graph entry has no
        /// splitter.
        /// </summary>
        private class ViewSplitter {
            public  Grid              control         = null;
            public  ColumnDefinition  control_column  = null;
            public  GridSplitter      gridSplitter    = null;
            public  ColumnDefinition  gridSplitter_column = null;
        }

        /// <summary>
        /// Set by top_sized and bot_sized; arrange_controls does nothing until both are true.
        /// </summary>
        public  bool                  top_area_init_done            = false;
        public  bool                  bot_area_init_done            = false;
        /// <summary>
        /// Set by InitializePanelInfo and reset, cleared by arrange_controls, so calls to
        /// arrange_controls after the first do nothing until the next rebuild.
        /// </summary>
        public  bool                  need_init_size                = false;
        public  Grid                  topArea                       = null;
        public  Grid                  bottomArea                    = null;
        public  GridSplitter          splitterLIST                  = null;
        public  GridSplitter          splitterMAP                   = null;
        public  GridSplitter          splitterSPEED                 = null;
        public  GridSplitter          splitterMainSub               = null;
        
        private List<ViewSplitter> viewSplitters = new List<ViewSplitter>();

        /// <summary>
        /// Index 0 is the top area's share of AppArea height (-1 means compute it from a 16:9
        /// video), 1 is the sub view's share of topArea width, and 2 to 5 are the list, speed, map
        /// and graph shares of bottomArea width.
        /// </summary>
        private List<PanelInfo>    panelInfos = new List<PanelInfo>();

        public UILayoutHorizontal() {
            reset_panel_info();
        }

        public override void full_screen() {
            topArea.Children.Remove(main.playBar);
            base.full_screen();
        }

        public override void unfull_screen() {
            // A WPF element can have only one parent, so playBar is detached from whichever Grid
            // holds it before being added to topArea; adding it while still attached elsewhere
            // would throw.
            if (main.playBar.Parent != null) {
                var parent_grid = main.playBar.Parent as System.Windows.Controls.Grid;
                if (parent_grid != null) {
                    parent_grid.Children.Remove(main.playBar);
                }
            }
            topArea.Children.Add(main.playBar);
            base.unfull_screen();
            
            // Placed after base.unfull_screen so the play bar ends in row 1 below the views,
            // spanning the main, splitter and sub columns.
            Grid.SetColumn(main.playBar, 0);
            Grid.SetRow(main.playBar, 1);
            Grid.SetColumnSpan(main.playBar, 3);
        }

        void reset_panel_info() {
            panelInfos.Clear();
            // Defaults: the sub view takes half the top width, and list, speed, map and graph take
            // 0.35, 0.1, 0.275 and 0.275 star of the bottom, which sum to 1.
            panelInfos.AddRange(new PanelInfo[] {
                new PanelInfo() { visible = true,   size_percent = -1   },
                new PanelInfo() { visible = true,   size_percent = 0.5  },
                new PanelInfo() { visible = true,   size_percent = 0.35 },
                new PanelInfo() { visible = true,   size_percent = 0.1  },
                new PanelInfo() { visible = true,   size_percent = 0.275},
                new PanelInfo() { visible = true,   size_percent = 0.275},
            });
        }

        public override void save(bool with_serialize) {
            panelInfos[0].visible       = true; // top area
            // Subtracting 13 and 4 removes the fixed first row and the 4-pixel splitter row from
            // the height. E.g. topArea 520 in AppArea 900 gives 520 / 883, about 0.589, which
            // arrange_controls uses as the row 1 star with 0.411 for row 3.
            panelInfos[0].size_percent  = this.topArea.ActualHeight / (AppArea.ActualHeight-4-13);

            panelInfos[1].visible       = btnSUB.Visibility == Visibility.Visible;
            panelInfos[1].size_percent  = btnSUB.ActualWidth / topArea.ActualWidth;

            panelInfos[2].visible       = btnLIST.Visibility == Visibility.Visible;
            // The 12 pixels are the three 4-pixel splitter columns that exist when all four bottom
            // panels show.
            panelInfos[2].size_percent  = btnLIST.ActualWidth / (bottomArea.ActualWidth-12);

            panelInfos[3].visible       = btnSPEED.Visibility == Visibility.Visible;
            panelInfos[3].size_percent  = btnSPEED.ActualWidth / (bottomArea.ActualWidth-12);

            panelInfos[4].visible       = btnMAP.Visibility == Visibility.Visible;
            panelInfos[4].size_percent  = btnMAP.ActualWidth / (bottomArea.ActualWidth-12);

            panelInfos[5].visible       = btnGRAPH.Visibility == Visibility.Visible;
            panelInfos[5].size_percent  = btnGRAPH.ActualWidth / (bottomArea.ActualWidth-12);

            // Format: an Int32 count, then per panel a Boolean visible flag and a Double fraction;
            // load reads them back in the same order.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                var bw = new System.IO.BinaryWriter(ms);
                bw.Write(panelInfos.Count);
                foreach (var info in panelInfos) {
                    bw.Write(info.visible);
                    bw.Write(info.size_percent);
                }
                bw.Flush();

                ms.Position = 0;
                byte[] buffer = new byte[(int)ms.Length];
                ms.Read(buffer, 0, buffer.Length);

                Moto_DR_Player.Properties.Settings.Default.Layout1 = Convert.ToBase64String(buffer);
            }

            Moto_DR_Player.Properties.Settings.Default.Save();
        }

        public override void load() {
            // An empty setting leaves panelInfos unchanged.
            if (!string.IsNullOrEmpty(Moto_DR_Player.Properties.Settings.Default.Layout1)) {
                using (System.IO.MemoryStream fs = new System.IO.MemoryStream(Convert.FromBase64String(Moto_DR_Player.Properties.Settings.Default.Layout1))) {
                    var br = new System.IO.BinaryReader(fs);
                    // A truncated stream raises EndOfStreamException inside the loop, which is
                    // swallowed before the partial list is assigned, so the current panelInfos
                    // stay; a stored count of 0 is ignored the same way.
                    try {
                        int count = br.ReadInt32();
                        var list = new List<PanelInfo>();
                        for (int i = 0; i < count; i++) {
                            list.Add(new PanelInfo() { visible = br.ReadBoolean(), size_percent = br.ReadDouble() });
                        }
                        if (list.Count > 0) {
                            panelInfos = list;
                        }
                    } catch (System.IO.EndOfStreamException) {
                    }
                }
            }
        }

        public override void initUI() {
            InitializePanelInfo(forInit: true);
        }

        /// <summary>
        /// Children leave this layout with Visibility set back to Visible, so panels hidden here do
        /// not stay hidden after both grids are emptied.
        /// </summary>
        public override void remove_child() {
            foreach (UIElement child in this.topArea.Children) {
                child.Visibility = Visibility.Visible;
            }
            foreach (UIElement child in this.bottomArea.Children) {
                child.Visibility = Visibility.Visible;
            }
            this.topArea.Children.Clear();
            this.bottomArea.Children.Clear();
        }

        void InitializePanelInfo(bool forInit = false) {
            // Both flags go false so arrange_controls waits for fresh top_sized and bot_sized
            // calls against the new structure.
            this.top_area_init_done = false;
            this.bot_area_init_done = false;
            need_init_size          = true;
            // The current row 1 is captured before the rows are cleared, so a rebuild keeps the
            // top area's existing height; the 0.95 star default applies only when row 1 did not
            // exist.
            var r = (this.AppArea.RowDefinitions.Count < 2 ) ? null : this.AppArea.RowDefinitions[1];

            this.AppArea.RowDefinitions.Clear();
            // Row order is fixed: 13-pixel row, top area, 4-pixel splitter row, bottom area; save
            // and arrange_controls index rows 1 and 3 and subtract 13 and 4 on that basis.
            var rd = new RowDefinition();
            rd.Height = new GridLength(13);
            this.AppArea.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            var tmp_height = new GridLength(0.95, GridUnitType.Star);
            rd.Height = (r==null) ? tmp_height : r.Height;
            rd.MinHeight = 200;
            this.AppArea.RowDefinitions.Add(rd);
            
            rd = new RowDefinition();
            rd.Height = new GridLength(4, GridUnitType.Pixel);
            this.AppArea.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(0.05, GridUnitType.Star);
            rd.MinHeight = 185;

            this.AppArea.RowDefinitions.Add(rd);

            topArea.Visibility      = Visibility.Visible;
            bottomArea.Visibility   = Visibility.Visible;

            initTopArea();
            initBottomArea();
        }
        void initTopArea() {
            topArea.Children.Clear();
            topArea.Children.Add(splitterMainSub);
            topArea.Children.Add(btnMAIN);
            topArea.Children.Add(btnSUB);
            topArea.Children.Add(main.playBar);

            topArea.ColumnDefinitions.Clear();
            topArea.ColumnDefinitions.Add(new ColumnDefinition());
            topArea.ColumnDefinitions.Add(new ColumnDefinition());
            topArea.ColumnDefinitions.Add(new ColumnDefinition());

            Grid.SetColumn(btnSUB,      2);
            Grid.SetColumn(btnMAIN,     0);
            Grid.SetColumn(splitterMainSub,      1);

            Grid.SetRow(btnSUB,         0);
            Grid.SetRow(btnMAIN,        0);
            Grid.SetRow(splitterMainSub, 0);

            // With the sub view hidden, btnMAIN spans all three columns and so also covers the
            // splitter and sub columns.
            Grid.SetColumnSpan(btnMAIN, this.panelInfos[1].visible ? 1 : 3);

            Grid.SetColumn(main.playBar,        0);
            Grid.SetRow(main.playBar,           1);
            Grid.SetColumnSpan(main.playBar,    3);

            // UpdateLayout runs a layout pass immediately; the two invalidations queue another
            // measure and arrange.
            topArea.UpdateLayout();
            topArea.InvalidateMeasure();
            topArea.InvalidateArrange();
        }

        void initBottomArea() {
            // Only children are added here; the bottom grid's columns are built by
            // arrange_controls.
            bottomArea.Children.Clear();

            // Spans are reset to 1 so each panel occupies exactly one cell whatever span it
            // carried before.
            Grid.SetColumnSpan(this.btnMAP,     1);
            Grid.SetColumnSpan(this.btnLIST,    1);
            Grid.SetColumnSpan(this.btnSPEED,   1);
            Grid.SetColumnSpan(this.btnGRAPH,   1);
            Grid.SetRowSpan(this.btnMAIN,       1);
            Grid.SetRowSpan(this.btnSUB,        1);

            bottomArea.Children.Add(splitterMAP);
            bottomArea.Children.Add(splitterLIST);
            bottomArea.Children.Add(splitterSPEED);

            bottomArea.Children.Add(btnMAP);
            bottomArea.Children.Add(btnLIST);
            bottomArea.Children.Add(btnSPEED);

            bottomArea.Children.Add(btnGRAPH);
        }

        public override void top_sized() {
            this.top_area_init_done = true;
            arrange_controls();
        }

        public override void bot_sized() {
            this.bot_area_init_done = true;
            arrange_controls();
        }

        /// <summary>
        /// Unlike initUI alone, both size flags are forced true here, so arrange_controls applies
        /// the default fractions at once instead of waiting for size callbacks.
        /// </summary>
        public override void reset() {
            reset_panel_info();
            initUI();

            this.top_area_init_done = true;
            this.bot_area_init_done = true;

            this.need_init_size     = true;
            arrange_controls();
        }

        public override void arrange_controls() {
            if (!this.top_area_init_done || !this.bot_area_init_done || !need_init_size) {
                return;   
            }
            // Cleared before any work so only the first call after a rebuild arranges.
            need_init_size = false;

            // Rebuilt in panel order list, speed, map, graph; toggle_visible relies on this order
            // for column positions.
            viewSplitters.Clear();
            viewSplitters.AddRange(new ViewSplitter[] {
                new ViewSplitter() { control = btnLIST,  gridSplitter = splitterLIST  },
                new ViewSplitter() { control = btnSPEED, gridSplitter = splitterSPEED },
                new ViewSplitter() { control = btnMAP,   gridSplitter = splitterMAP },
                new ViewSplitter() { control = btnGRAPH, gridSplitter = null }
            });
            btnSUB.Margin = new Thickness(0);
            if (AppArea.RowDefinitions.Count == 0) {
                return;
            }
            ColumnDefinition cd;
            // Automatic sizing gives the top area the height of a 16:9 video at half the top
            // width, plus 70 pixels. E.g. topArea 1600 wide in AppArea 900 high gives 800 / 1.778
            // = 450, so height is 520 and the bottom is 900 - 4 - 520 - 13 = 363.
            if (this.panelInfos[0].size_percent == -1) {
                var width   = topArea.ActualWidth / 2;
                var video_ratio = (16.0/9);
                var height  = width / video_ratio + 70;
                var bottom_height = AppArea.ActualHeight-4-height-13;
                // The bottom is kept at least 50 pixels, with the difference taken from the top:
                // in AppArea 500 the bottom would be -37, so it becomes 50 and the top 433.
                if (bottom_height < 50) {
                    bottom_height = 50;
                    height = AppArea.ActualHeight - 4 - bottom_height - 13;
                }
                // Both rows are star-sized with pixel-to-AppArea ratios, so only their proportion
                // matters; the rows' MinHeight values still apply.
                AppArea.RowDefinitions[1].Height = new GridLength(height / AppArea.ActualHeight, GridUnitType.Star);
                AppArea.RowDefinitions[3].Height = new GridLength(bottom_height / AppArea.ActualHeight, GridUnitType.Star);
            } else {
                AppArea.RowDefinitions[1].Height = new GridLength(panelInfos[0].size_percent, GridUnitType.Star);
                AppArea.RowDefinitions[3].Height = new GridLength(1-panelInfos[0].size_percent, GridUnitType.Star);
            }

            // Main and sub columns split topArea as 1 - p and p star around a 4-pixel splitter,
            // each at least 200 pixels wide.
            topArea.ColumnDefinitions[0].Width = new GridLength(1-panelInfos[1].size_percent, GridUnitType.Star);
            topArea.ColumnDefinitions[0].MinWidth = 200;

            topArea.ColumnDefinitions[1].Width = new GridLength(4, GridUnitType.Pixel);
            topArea.ColumnDefinitions[2].Width = new GridLength(panelInfos[1].size_percent, GridUnitType.Star);
            topArea.ColumnDefinitions[2].MinWidth = 200;

            // Seven columns are built: panel, splitter, panel, splitter, panel, splitter, graph.
            // Each column object is stored in viewSplitters so toggle_visible can remove and later
            // reinsert the same instance.
            bottomArea.ColumnDefinitions.Clear();
            cd = new ColumnDefinition();
            cd.Width = new GridLength(panelInfos[2].size_percent, GridUnitType.Star);
            cd.MinWidth = 320;
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[0].control_column = cd;

            cd = new ColumnDefinition();
            cd.Width = new GridLength(4, GridUnitType.Pixel);
            cd.Tag = "split";
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[0].gridSplitter_column = cd;

            cd = new ColumnDefinition();
            cd.Width = new GridLength(panelInfos[3].size_percent, GridUnitType.Star);
            cd.MinWidth = 110;
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[1].control_column = cd;

            cd = new ColumnDefinition();
            cd.Width = new GridLength(4, GridUnitType.Pixel);
            cd.Tag = "split";
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[1].gridSplitter_column = cd;

            cd = new ColumnDefinition();
            cd.Width = new GridLength(panelInfos[4].size_percent, GridUnitType.Star);
            cd.MinWidth = 130;
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[2].control_column = cd;

            cd = new ColumnDefinition();
            cd.Width = new GridLength(4, GridUnitType.Pixel);
            cd.Tag = "split";
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[2].gridSplitter_column = cd;

            cd = new ColumnDefinition();
            cd.Width = new GridLength(panelInfos[5].size_percent, GridUnitType.Star);
            cd.MinWidth = 220;
            bottomArea.ColumnDefinitions.Add(cd);
            viewSplitters[3].control_column = cd;
            viewSplitters[3].gridSplitter_column = null;


            // These starting columns fit the full seven-column grid; toggle_visible at the end
            // reassigns the column of every visible panel and of its paired splitter.
            Grid.SetColumn(btnLIST, 0);

            Grid.SetColumn(btnSPEED, 2);

            Grid.SetColumn(btnMAP, 4);

            Grid.SetColumn(btnGRAPH, 6);

            Grid.SetColumn(splitterLIST, 1);
            Grid.SetColumn(splitterMAP, 3);
            Grid.SetColumn(splitterSPEED, 5);


            if (!this.panelInfos[1].visible) {
                Grid.SetColumnSpan(btnMAIN, 3);
            } else {
                Grid.SetColumnSpan(btnMAIN, 1);
            }

            // On the first initialisation the sub view is shown regardless of its saved flag;
            // showSubIfNeed applies the saved state and clears is_first_time_init.
            if (UILayout.is_first_time_init) {
                btnSUB.Visibility = Visibility.Visible;
            } else {
                btnSUB.Visibility = this.panelInfos[1].visible ? Visibility.Visible : Visibility.Hidden;
            }
            // The close button follows the sub view's visibility here, in showSubIfNeed and in
            // toggle_sub.
            main.btnCloseGraphHorizontal.Visibility = btnSUB.Visibility;
            if (!this.panelInfos[3].visible) {
                btnSPEED.Visibility = Visibility.Hidden;
            } else {
                btnSPEED.Visibility = Visibility.Visible;
            }

            if (!this.panelInfos[4].visible) {
                btnMAP.Visibility = Visibility.Hidden;
            } else {
                btnMAP.Visibility= Visibility.Visible;
            }

            if (!this.panelInfos[5].visible) {
                btnGRAPH.Visibility = Visibility.Hidden;
            } else {
                btnGRAPH.Visibility = Visibility.Visible;
            }

            // Removes the columns of panels just hidden from the saved flags and places the rest.
            toggle_visible();

            Moto_DR_Player.MainWindow.main.UpdatePanelMenu();
        }
        public override void showSubIfNeed() {
            UILayout.is_first_time_init = false;
            btnSUB.Visibility = this.panelInfos[1].visible ? Visibility.Visible : Visibility.Hidden;
            main.btnCloseGraphHorizontal.Visibility = btnSUB.Visibility;
            toggle_visible();
        }

        /// <summary>
        /// ToggleItem values other than these four are ignored.
        /// </summary>
        internal override void toggle(LayoutManager.ToggleItem toggle, bool visible) {
            switch (toggle) {
                case LayoutManager.ToggleItem.MAP:
                    toggle_map(visible);
                    break;
                case LayoutManager.ToggleItem.SUB:
                    toggle_sub(visible);
                    break;
                case LayoutManager.ToggleItem.SPEED:
                    toggle_speed(visible);
                    break;
                case LayoutManager.ToggleItem.GRAPH:
                    toggle_graph(visible);
                    break;
            }
        }

        public override void toggle_map(bool visible) {
            if (!visible) {
                btnMAP.Visibility = Visibility.Hidden;
            } else {
                btnMAP.Visibility = Visibility.Visible;
            }
            // toggle_visible then drops or restores the panel's column and splitter so the
            // remaining panels fill the bottom area.
            toggle_visible();
        }

        public override void toggle_sub(bool visible) {
            // The new state comes from btnSUB's current Visibility, not from the visible argument;
            // btnMAIN widens to three columns while the sub view is hidden. Only the top area
            // changes, so toggle_visible is not called.
            if (btnSUB.Visibility == Visibility.Visible) {
                btnSUB.Visibility = Visibility.Hidden;
                Grid.SetColumnSpan(btnMAIN, 3);
            } else {
                btnSUB.Visibility = Visibility.Visible;
                Grid.SetColumnSpan(btnMAIN, 1);
            }
            main.btnCloseGraphHorizontal.Visibility = btnSUB.Visibility;
        }

        public override void toggle_speed(bool visible) {
            if (!visible) {
                btnSPEED.Visibility = Visibility.Hidden;
            } else {
                btnSPEED.Visibility = Visibility.Visible;
            }
            toggle_visible();
        }

        public override void toggle_graph(bool visible) {
            if (!visible) {
                btnGRAPH.Visibility = Visibility.Hidden;
            } else {
                btnGRAPH.Visibility = Visibility.Visible;
            }
            toggle_visible();
        }

        void toggle_visible() {

            // count is the next free column index in the bottom grid; each visible panel takes two
            // slots (panel and splitter), so after the loop it is twice the number of visible
            // panels.
            int count = 0;
            var cc_list = this.bottomArea.ColumnDefinitions;
            var c_list = this.bottomArea.Children;

            foreach (var splitter in viewSplitters) {
                if (splitter.control.Visibility == Visibility.Visible) {
                    if (!cc_list.Contains(splitter.control_column)) {
                        // Inserting at count keeps columns in panel order, because earlier visible
                        // panels already occupy the slots before it.
                        cc_list.Insert(count, splitter.control_column);
                    }
                    if (splitter.gridSplitter_column != null && !cc_list.Contains(splitter.gridSplitter_column)) {
                        cc_list.Insert(count+1, splitter.gridSplitter_column);
                    }
                    if (splitter.gridSplitter != null && !c_list.Contains(splitter.gridSplitter)) {
                        c_list.Add(splitter.gridSplitter);
                    }
                    count += 2;
                } else {
                    // A hidden panel keeps its child element but loses its column, its splitter
                    // column and its splitter element.
                    if (cc_list.Contains(splitter.control_column)) {
                        cc_list.Remove(splitter.control_column);
                    }
                    if (splitter.gridSplitter_column != null && cc_list.Contains(splitter.gridSplitter_column)) {
                        cc_list.Remove(splitter.gridSplitter_column);
                    }
                    if (splitter.gridSplitter != null && c_list.Contains(splitter.gridSplitter)) {
                        c_list.Remove(splitter.gridSplitter);
                    }
                }
            }

            // This pass assigns columns, and the last visible panel (cur + 2 >= count) loses its
            // splitter so none trails the final panel. E.g. with speed hidden: count 6, list 0
            // with splitter 1, map 2 with splitter 3, graph 4. If graph is hidden instead, count
            // is 4 and map at 2 loses its splitter until a later panel shows again.
            int cur = 0; 
            for (int i = 0, length = this.viewSplitters.Count*2; i < length; i += 2) {
                var splitter = viewSplitters[i/2];
                if (splitter.control.Visibility == Visibility.Visible) {
                    Grid.SetColumn(splitter.control, cur);
                    if (cur + 2 >= count) {
                        if (splitter.gridSplitter_column != null && cc_list.Contains(splitter.gridSplitter_column)) {
                            cc_list.Remove(splitter.gridSplitter_column);
                        }
                        if (splitter.gridSplitter != null && c_list.Contains(splitter.gridSplitter)) {
                            c_list.Remove(splitter.gridSplitter);
                        }
                    } else {
                        if (splitter.gridSplitter != null) {
                            Grid.SetColumn(splitter.gridSplitter, cur+1);
                        }
                    }
                    cur += 2;
                }
            }
        }
    }
}
