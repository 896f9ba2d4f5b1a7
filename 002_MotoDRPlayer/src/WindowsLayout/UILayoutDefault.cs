/*
 * Builds and maintains a WPF layout of one window area in three rows: a top grid holding the main
 * view and a map, a 4px splitter row, and a bottom grid holding SUB, LIST, SPEED and GRAPH panels
 * separated by grid splitters. Each panel's visibility and size fraction sits in panelInfos, which
 * save writes as Base64 into a setting and load reads back. initUI builds the rows and places the
 * controls. The bottom columns are built only in arrange_controls, after both top_sized and
 * bot_sized have reported. After that, each visibility toggle passes through toggle_visible, which
 * removes or reinserts bottom columns so that the visible panels sit side by side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Moto_DR_Player;

namespace WindowsLayout
{
    /// <summary>
    /// Six PanelInfo entries, in a fixed order, are the layout state shared by save, load and the
    /// builders below: top-row height, then MAP, SUB, LIST, SPEED and GRAPH.
    /// </summary>
    class UILayoutDefault : UILayout
    {
        /// <summary>
        /// These two flags and need_init_size gate arrange_controls. It runs only after both areas
        /// have reported a size, and only once per InitializePanelInfo.
        /// </summary>
        public bool top_area_init_done = false;
        public bool bot_area_init_done = false;
        public bool need_init_size = false;
        /// <summary>
        /// The bottom panels in column order, each paired with its splitter and ColumnDefinition
        /// objects. The list is filled by arrange_controls and walked by toggle_visible.
        /// </summary>
        private List<ViewSplitter> viewSplitters = new List<ViewSplitter>();
        public Grid topArea, bottomArea;
        public GridSplitter splitterMAIN, splitterSUB, splitterLIST, splitterSPEED;
        List<PanelInfo> panelInfos = new List<PanelInfo>();
        /// <summary>
        /// Seeds panelInfos with the defaults, so that load and initUI always find six entries.
        /// </summary>
        public UILayoutDefault()
        {
            reset_panel_info();
        }
        /// <summary>
        /// The play bar is detached first so that the base full-screen handling can parent it
        /// elsewhere.
        /// </summary>
        public override void full_screen()
        {
            btnMAIN.Children.Remove(main.playBar);
            base.full_screen();
        }
        /// <summary>
        /// Reattaches the play bar to btnMAIN, in row 1 and column 0 of that grid, after full
        /// screen.
        /// </summary>
        public override void unfull_screen()
        {
            // An element can have only one visual parent, so it is removed from its current Grid
            // before being added back.
            if (main.playBar.Parent != null)
            {
                Grid playerBarParent = main.playBar.Parent as Grid;
                if (playerBarParent != null)
                {
                    playerBarParent.Children.Remove(main.playBar);
                }
            }
            btnMAIN.Children.Add(main.playBar);
            base.unfull_screen();
            Grid.SetRow(main.playBar, 1);
            Grid.SetColumn(main.playBar, 0);
        }
        /// <summary>
        /// The SUB and LIST widths of -1 tell arrange_controls to compute default widths from the
        /// bottom area's size.
        /// </summary>
        private void reset_panel_info()
        {
            panelInfos.Clear();
            panelInfos.AddRange(new PanelInfo[]
            {
                new PanelInfo{visible = true, size_percent = 0.7},
                new PanelInfo{visible = true, size_percent = 0.35},//map
                new PanelInfo{visible = true, size_percent = -1d},//sub
                new PanelInfo{visible = true, size_percent = -1d},//list
                new PanelInfo{visible = true, size_percent = 0.11},//speed
                new PanelInfo{visible = true, size_percent = 0.35},//graph
            });
        }
        /// <summary>
        /// Stores each panel's visibility and its size as a fraction of its area, so a layout can
        /// be restored at a different window size. Index 0 is the fraction of the top row's height;
        /// 4px is taken off for the splitter row. Indices 1 to 5 are widths, with 12px of splitters
        /// taken off. A hidden SUB, SPEED or GRAPH keeps its size, because toggle_visible removed
        /// its column and its Grid.Column now points at another panel's column.
        /// </summary>
        public override void save(bool with_serialize)
        {
            panelInfos[0].visible = true;
            panelInfos[0].size_percent = topArea.ActualHeight / (AppArea.ActualHeight - 4);
            {
                panelInfos[1].visible = (btnMAP.Visibility == Visibility.Visible);
                var c = (topArea.ActualWidth - 12);
                panelInfos[1].size_percent =  btnMAP.ActualWidth / c;
            }
            {
                panelInfos[2].visible = btnSUB.Visibility == Visibility.Visible;
                var c = (bottomArea.ActualWidth - 12);
                if (panelInfos[2].visible)
                {
                    panelInfos[2].size_percent = btnSUB.ActualWidth / c;
                }
            }
            {
                panelInfos[3].visible = btnLIST.Visibility == Visibility.Visible;
                var c = (bottomArea.ActualWidth - 12);
                panelInfos[3].size_percent = btnLIST.ActualWidth / c;
            }
            {
                panelInfos[4].visible = btnSPEED.Visibility == Visibility.Visible;
                var c = (bottomArea.ActualWidth - 12);
                if (panelInfos[4].visible)
                {
                    panelInfos[4].size_percent =  btnSPEED.ActualWidth / c;
                }
            }
            {
                panelInfos[5].visible = btnGRAPH.Visibility == Visibility.Visible;
                var c = (bottomArea.ActualWidth - 12);
                if (panelInfos[5].visible)
                {
                    panelInfos[5].size_percent = btnGRAPH.ActualWidth / c;
                }
            }
            
            // The stream layout is an Int32 count, then for each panel a bool followed by a
            // double. load reads the same layout back.
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true, so disposing the writer flushes it without closing ms, which
                // is still read below.
                using (var bw = new BinaryWriter(ms, Encoding.UTF8, true))
                {
                    bw.Write(panelInfos.Count);
                    foreach (var p in panelInfos)
                    {
                        bw.Write(p.visible);
                        bw.Write(p.size_percent);
                    }
                }
                // The stream is rewound so that its whole contents are copied into buffer before
                // being Base64-encoded.
                ms.Position = 0;
                byte[] buffer = new byte[(int)ms.Length];
                ms.Read(buffer, 0, buffer.Length);
                Moto_DR_Player.Properties.Settings.Default.Layout0 = Convert.ToBase64String(buffer);
            }
            Moto_DR_Player.Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Replaces panelInfos only when a stored layout decodes fully and has as many entries as
        /// the current list. Otherwise the current values stay. The loaded values take effect on
        /// the UI only when InitializePanelInfo and arrange_controls next run.
        /// </summary>
        public override void load()
        {
            if (!string.IsNullOrEmpty(Moto_DR_Player.Properties.Settings.Default.Layout0))
            {
                // Bad Base64 throws FormatException and truncated data throws
                // EndOfStreamException. Both are swallowed, and panelInfos is untouched because it
                // is assigned only after every entry has been read.
                try
                {
                    using (var ms = new MemoryStream(Convert.FromBase64String(Moto_DR_Player.Properties.Settings.Default.Layout0)))
                    using (var br = new BinaryReader(ms, Encoding.UTF8))
                    {
                        int count = br.ReadInt32();
                        // A count other than six is ignored, so a stored layout with a different
                        // number of panels is never partly applied.
                        if (count == panelInfos.Count)
                        {
                            var loaded = new List<PanelInfo>();
                            for (int i = 0; i < count; i++)
                            {
                                bool visible = br.ReadBoolean();
                                double size_percent = br.ReadDouble();
                                loaded.Add(new PanelInfo { visible = visible, size_percent = size_percent });
                            }
                            panelInfos = loaded;
                        }
                    }
                }
                catch (FormatException)
                {
                }
                catch (EndOfStreamException)
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds rows and controls from panelInfos. The bottom columns follow later, in
        /// arrange_controls.
        /// </summary>
        public override void initUI()
        {
            InitializePanelInfo(true);
        }

        /// <summary>
        /// Detaches every panel from both areas and from btnMAIN's play bar. Hidden panels are made
        /// Visible first, so that they are not left hidden if the same controls are placed into
        /// another layout.
        /// </summary>
        public override void remove_child()
        {
            foreach (var c in topArea.Children)
            {
                (c as UIElement).Visibility = Visibility.Visible;
            }
            foreach (var c in bottomArea.Children)
            {
                (c as UIElement).Visibility = Visibility.Visible;
            }
            topArea.Children.Clear();
            bottomArea.Children.Clear();
            btnMAIN.Children.Remove(main.playBar);

        }

        /// <summary>
        /// Clearing both init flags and setting need_init_size makes the next top_sized and
        /// bot_sized pair trigger a single arrange_controls.
        /// </summary>
        private void InitializePanelInfo(bool forInit)
        {
            top_area_init_done = false;
            bot_area_init_done = false;
            need_init_size = true;

            // The top and bottom rows use the stored fraction and its complement as star sizes.
            // For example, 0.7 gives 0.7* and 0.3*, so the top gets 70% of the height left after
            // the 4px splitter row. MinHeight 200 and 185 keep each row usable.
            AppArea.RowDefinitions.Clear();
            {
                RowDefinition r = new RowDefinition();
                r.Height = new GridLength(panelInfos[0].size_percent, GridUnitType.Star);
                r.MinHeight = 200;
                AppArea.RowDefinitions.Add(r);
            }
            {
                RowDefinition r = new RowDefinition();
                r.Height = new GridLength(4, GridUnitType.Pixel);
                AppArea.RowDefinitions.Add(r);
            }

            {
                RowDefinition r = new RowDefinition();
                // The fraction is narrowed to float here, which can shift its low digits slightly.
                float vh_left = 1 - (float)panelInfos[0].size_percent;
                r.Height = new GridLength(vh_left, GridUnitType.Star);
                r.MinHeight = 185;
                AppArea.RowDefinitions.Add(r);
            }

            topArea.Visibility = Visibility.Visible;
            bottomArea.Visibility = Visibility.Visible;
            // Only the top columns are sized here. The bottom columns need the bottom area's
            // actual size, so they wait for arrange_controls.
            initTopArea();
            initBottomArea();
        }


        /// <summary>
        /// Expects topArea to already have at least five column definitions, since columns 2 and 4
        /// are indexed directly. btnMAIN spans columns 0 to 2, splitterMAIN sits in column 3 and
        /// btnMAP in column 4.
        /// </summary>
        private void initTopArea()
        {
            topArea.Children.Clear();
            // The play bar is removed before being added again, so adding it never finds it still
            // parented.
            btnMAIN.Children.Remove(main.playBar);
            topArea.Children.Add(splitterMAIN);
            topArea.Children.Add(btnMAP);
            topArea.Children.Add(btnMAIN);
            Grid.SetColumn(btnMAP, 4);
            Grid.SetColumn(btnMAIN, 0);
            Grid.SetColumn(splitterMAIN, 3);
            Grid.SetColumnSpan(btnMAIN, 3);
            Grid.SetRow(btnMAIN, 0);
            btnMAIN.Children.Add(main.playBar);
            Grid.SetColumn(main.playBar, 0);
            Grid.SetRow(main.playBar, 1);
            {
                // The map's fraction and its complement become star widths. A map of 0.35 gives
                // 0.65* to the main view's column and 0.35* to the map's column.
                topArea.ColumnDefinitions[2].Width = new GridLength(1-panelInfos[1].size_percent, GridUnitType.Star);
                topArea.ColumnDefinitions[4].Width = new GridLength(panelInfos[1].size_percent, GridUnitType.Star);
                topArea.ColumnDefinitions[2].MinWidth = 500;
                topArea.ColumnDefinitions[4].MinWidth = 268;
            }

            topArea.UpdateLayout();
            topArea.InvalidateMeasure();
            topArea.InvalidateArrange();
        }

        /// <summary>
        /// Only adds the bottom children and resets their spans to 1. Column indices are assigned
        /// in arrange_controls once the columns exist.
        /// </summary>
        private void initBottomArea()
        {
            bottomArea.Children.Clear();
            bottomArea.Children.Add(btnSUB);
            bottomArea.Children.Add(btnLIST);
            bottomArea.Children.Add(btnSPEED);
            bottomArea.Children.Add(btnGRAPH);
            bottomArea.Children.Add(splitterSUB);
            bottomArea.Children.Add(splitterLIST);
            bottomArea.Children.Add(splitterSPEED);

            Grid.SetColumnSpan(btnMAP, 1);
            Grid.SetColumnSpan(btnLIST, 1);
            Grid.SetColumnSpan(btnSPEED, 1);
            Grid.SetColumnSpan(btnGRAPH, 1);
            Grid.SetColumnSpan(btnSUB, 1);
            Grid.SetRow(btnSUB, 0);
        }

        /// <summary>
        /// top_sized and bot_sized each set their own flag. arrange_controls runs its body on
        /// whichever of the two arrives second.
        /// </summary>
        public override void top_sized()
        {
            top_area_init_done = true;
            arrange_controls();
        }
        
        public override void bot_sized()
        {
            bot_area_init_done = true;
            arrange_controls();
        }

        /// <summary>
        /// Restores default fractions and rebuilds the layout. If the top row's star height was
        /// already 0.7 (within 0.001), the method does not wait for top_sized and bot_sized. It
        /// sets the flags itself and arranges the bottom columns at once.
        /// </summary>
        public override void reset()
        {
            this.reset_panel_info();
            bool isDefaultHeight = AppArea.RowDefinitions[0].Height.Value == 0.7;
            bool isNearDefaultHeight = Math.Abs(AppArea.RowDefinitions[0].Height.Value - 0.7) < 0.001;
            initUI();
            if (isDefaultHeight | isNearDefaultHeight)
            {
                top_area_init_done = true;
                bot_area_init_done = true;
                need_init_size = true;
                arrange_controls();
            }
        }
        /// <summary>
        /// Builds the seven bottom columns, three of them fixed 4px splitter columns, which is why
        /// 12px is taken off widths elsewhere. It then applies visibility and lets toggle_visible
        /// collapse hidden panels.
        /// </summary>
        public override void arrange_controls()
        {
            if (!top_area_init_done || !bot_area_init_done || !need_init_size)
            {
                return;
            }
            // Cleared at once, so later size reports do not rebuild the columns and discard
            // splitter-dragged widths.
            need_init_size = false;
            viewSplitters.Clear();
            {
                // GRAPH is last and has no splitter of its own. A splitter sits only between a
                // panel and the one to its right.
                viewSplitters.AddRange(new ViewSplitter[]
                {
                    new ViewSplitter{control = btnSUB, gridSplitter = splitterSUB},
                    new ViewSplitter{control = btnLIST, gridSplitter = splitterLIST},
                    new ViewSplitter{control = btnSPEED, gridSplitter = splitterSPEED},
                    new ViewSplitter{control = btnGRAPH, gridSplitter = null},
                });
            }
            double subp = panelInfos[2].size_percent;
            double listp = panelInfos[3].size_percent;
            double listplayerpercent =  1 - panelInfos[1].size_percent;
            double speedp = panelInfos[4].size_percent;
            // The 13px top margin is also subtracted by GetSubplayerPercentHD when it computes
            // SUB's 16:9 width.
            btnSUB.Margin = new Thickness(0, 13, 0, 0);
            // A value of -1 marks a default layout with no saved widths. SUB is then sized to show
            // 16:9 video at the bottom area's height, and LIST takes what remains of the player
            // width after SUB and SPEED. For example, with a map of 0.35, a SUB of 0.3 and a SPEED
            // of 0.11, LIST gets 0.65-0.3-0.11 = 0.24. If nothing remains, LIST gets 0 and keeps
            // its MinWidth.
            if (subp == -1d)
            {
                subp = GetSubplayerPercentHD();
                listp = Math.Max(0, listplayerpercent - subp- speedp);
            }
            // Star widths are relative, so the fractions need not sum to 1. With the defaults,
            // SUB, LIST and SPEED together take 0.65, the same share as the top's main column, and
            // GRAPH takes the map's 0.35.
            bottomArea.ColumnDefinitions.Clear();
            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(subp, GridUnitType.Star);
                c.MinWidth = 50;
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[0].control_column = c;
            }
            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(4, GridUnitType.Pixel);
                c.Tag = "split";
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[0].gridSplitter_column = c;
            }

            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(listp, GridUnitType.Star);
                c.MinWidth = 320;
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[1].control_column = c;
            }
            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(4, GridUnitType.Pixel);
                c.Tag = "split";
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[1].gridSplitter_column = c;
            }
            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(speedp, GridUnitType.Star);
                c.MinWidth = 110;
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[2].control_column = c;
            }
            {
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(4, GridUnitType.Pixel);
                c.Tag = "split";
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[2].gridSplitter_column = c;
            }
            {
                ColumnDefinition c = new ColumnDefinition();
                // GRAPH's fraction is used directly, because only SUB and LIST have a computed
                // default.
                c.Width = new GridLength(panelInfos[5].size_percent, GridUnitType.Star);
                c.MinWidth = 150;
                bottomArea.ColumnDefinitions.Add(c);
                viewSplitters[3].control_column = c;
                viewSplitters[3].gridSplitter_column = null;
            }

            // These indices assume all seven columns exist. toggle_visible reassigns them right
            // after to match the visible panels.
            Grid.SetColumn(btnSUB, 0);
            Grid.SetColumn(btnLIST, 2);
            Grid.SetColumn(btnSPEED, 4);
            Grid.SetColumn(btnGRAPH, 6);
            Grid.SetColumn(splitterSUB, 1);
            Grid.SetColumn(splitterLIST, 3);
            Grid.SetColumn(splitterSPEED, 5);
            // When the map is hidden, btnMAIN spans five columns so it also covers the splitter
            // and map columns.
            if (!panelInfos[1].visible)
            {
                btnMAP.Visibility = Visibility.Hidden;
                Grid.SetColumnSpan(btnMAIN, 5);
            }
            else
            {
                btnMAP.Visibility = Visibility.Visible;
                Grid.SetColumnSpan(btnMAIN, 3);
            }
            // While is_first_time_init is set, SUB is shown regardless of the saved value.
            // showSubIfNeed later applies the saved visibility.
            if (is_first_time_init)
            {
                btnSUB.Visibility = Visibility.Visible;
            }
            else
            {
                btnSUB.Visibility = panelInfos[2].visible ? Visibility.Visible : Visibility.Hidden;
            }
            btnSPEED.Visibility = panelInfos[4].visible ? Visibility.Visible : Visibility.Hidden;
            btnGRAPH.Visibility = panelInfos[5].visible ? Visibility.Visible : Visibility.Hidden;
            // Removes the columns of panels just hidden, then tells the main window to refresh its
            // panel menu.
            toggle_visible();
            MainWindow.main.UpdatePanelMenu();
        }

        /// <summary>
        /// Ends the first-time override and applies SUB's saved visibility, rebuilding the bottom
        /// columns to match.
        /// </summary>
        public override void showSubIfNeed()
        {
            is_first_time_init = false;
            btnSUB.Visibility = panelInfos[2].visible ? Visibility.Visible : Visibility.Hidden;
            toggle_visible();
        }

        /// <summary>
        /// Hiding the map drops its column's MinWidth to 0 and widens btnMAIN over it. Showing it
        /// restores the 268px minimum used by initTopArea.
        /// </summary>
        public override void toggle_map(bool visible)
        {
            if (!visible)
            {
                btnMAP.Visibility = Visibility.Hidden;
                int ind = Grid.GetColumn(btnMAP);
                topArea.ColumnDefinitions[ind].MinWidth = 0;
                Grid.SetColumnSpan(btnMAIN, 5);
            }
            else
            {
                btnMAP.Visibility = Visibility.Visible;
                int ind = Grid.GetColumn(btnMAP);
                topArea.ColumnDefinitions[ind].MinWidth = 268;
                Grid.SetColumnSpan(btnMAIN, 3);
            }
        }
        
        /// <summary>
        /// toggle_sub, toggle_speed and toggle_graph all just set Visibility and call
        /// toggle_visible, which does the column work.
        /// </summary>
        public override void toggle_sub(bool visible)
        {
            if (!visible)
            {
                btnSUB.Visibility = Visibility.Hidden;
            }
            else
            {
                btnSUB.Visibility = Visibility.Visible;
            }
            toggle_visible();
        }

        public override void toggle_speed(bool visible)
        {
            if (!visible)
            {
                btnSPEED.Visibility = Visibility.Hidden;
            }
            else
            {
                btnSPEED.Visibility = Visibility.Visible;
            }
            toggle_visible();
        }

        public override void toggle_graph(bool visible)
        {
            if (!visible)
            {
                btnGRAPH.Visibility = Visibility.Hidden;
            }
            else
            {
                btnGRAPH.Visibility = Visibility.Visible;
            }
            toggle_visible();
        }

        /// <summary>
        /// LayoutManager.ToggleItem values other than these four are ignored.
        /// </summary>
        internal override void toggle(LayoutManager.ToggleItem toggle, bool visible)
        {
            switch (toggle)
            {
                case LayoutManager.ToggleItem.MAP: toggle_map(visible); break;
                case LayoutManager.ToggleItem.SUB: toggle_sub(visible); break;
                case LayoutManager.ToggleItem.SPEED: toggle_speed(visible); break;
                case LayoutManager.ToggleItem.GRAPH: toggle_graph(visible); break;
                default: break;
            }
        }

        /// <summary>
        /// Makes the bottom ColumnDefinitions hold only the columns of visible panels, in
        /// viewSplitters order. It then renumbers Grid.Column and drops the splitter after the last
        /// visible panel. The same ColumnDefinition objects are removed and reinserted, so a panel
        /// keeps its width when shown again.
        /// </summary>
        private void toggle_visible()
        {
            // s_index is where the next visible panel's column belongs. It grows by 2 for each
            // visible panel, so after the loop it is twice the visible count.
            int s_index = 0;
            var colDefs = bottomArea.ColumnDefinitions;
            var children = bottomArea.Children;
            foreach (var v in viewSplitters)
            {
                if (v.control.Visibility == Visibility.Visible)
                {
                    if (!colDefs.Contains(v.control_column))
                    {
                        // Inserting at s_index, not appending, keeps the columns in panel order
                        // when a middle panel is shown again.
                        colDefs.Insert(s_index, v.control_column);
                    }
                    if (v.gridSplitter_column != null && !colDefs.Contains(v.gridSplitter_column))
                    {
                        // A splitter column dropped earlier because its panel was last is restored
                        // here when a panel to its right becomes visible.
                        colDefs.Insert(s_index + 1, v.gridSplitter_column);
                    }
                    if (v.gridSplitter != null && !children.Contains(v.gridSplitter))
                    {
                        children.Add(v.gridSplitter);
                    }
                    s_index += 2;
                }
                else
                {
                    if (colDefs.Contains(v.control_column))
                    {
                        colDefs.Remove(v.control_column);
                    }
                    if (v.gridSplitter_column != null && colDefs.Contains(v.gridSplitter_column))
                    {
                        colDefs.Remove(v.gridSplitter_column);
                    }
                    if (v.gridSplitter != null && children.Contains(v.gridSplitter))
                    {
                        children.Remove(v.gridSplitter);
                    }
                }
            }

            // Example: with SUB hidden, s_index is 6. LIST goes to column 0 with its splitter at
            // 1, SPEED to 2 with its splitter at 3, and GRAPH to 4. With GRAPH hidden instead,
            // SPEED is last at column 4 and its splitter column is removed.
            int col = 0;
            var count = viewSplitters.Count * 2;
            for (int i = 0; i < count; i+=2)
            {
                var v = viewSplitters[i/2];
                if (v.control.Visibility == Visibility.Visible)
                {
                    Grid.SetColumn(v.control, col);
                    // col + 2 >= s_index holds only for the last visible panel, so no splitter is
                    // left at the right edge.
                    if (col + 2 >= s_index)
                    {
                        if (v.gridSplitter_column != null && colDefs.Contains(v.gridSplitter_column))
                        {
                            colDefs.Remove(v.gridSplitter_column);
                        }
                        if (v.gridSplitter != null && children.Contains(v.gridSplitter))
                        {
                            children.Remove(v.gridSplitter);
                        }
                    }
                    else
                    {
                        if (v.gridSplitter != null)
                        {
                            Grid.SetColumn(v.gridSplitter, col + 1);
                        }
                    }
                    col += 2;
                }
            }

        }

        /// <summary>
        /// Returns SUB's width fraction for 16:9 video at the bottom area's height. Example: a
        /// height of 283 minus the 13px margin gives 270, times 16/9 gives 480; over a width of
        /// 1612 - 12 = 1600 that gives 0.3. It needs the area's actual size, so it is valid only
        /// after layout.
        /// </summary>
        double GetSubplayerPercentHD()
        {
            Size s;
            var bw = bottomArea.ActualHeight;
            var ah = bw - btnSUB.Margin.Top;
            var aw = 1.77777777777777777777777 * ah;
            s = new Size(aw, ah);
            var w = WidthOfBottomNoSplitter();
            System.Console.WriteLine("height: " + bw.ToString() + "|" + btnSUB.Margin.Top.ToString());
            return s.Width / w;
        }

        /// <summary>
        /// Subtracts the three 4px splitter columns, the same 12px that save uses.
        /// </summary>
        double WidthOfBottomNoSplitter()
        {
            return bottomArea.ActualWidth - 12;
        }


        /// <summary>
        /// Holds one bottom panel with its splitter and their ColumnDefinition objects, so
        /// toggle_visible can take them out and put them back as a unit.
        /// </summary>
        private class ViewSplitter
        {
            public Grid control;
            public ColumnDefinition control_column;
            public GridSplitter gridSplitter;
            public ColumnDefinition gridSplitter_column;
        }
    }
}
