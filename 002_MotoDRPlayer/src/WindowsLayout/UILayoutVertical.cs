/*
 * Lays out the player's panels in a vertical arrangement. The left column holds btnMAIN above
 * btnSUB with playBar below them. The right column stacks btnMAP, btnGRAPH and listArea, and
 * listArea in turn holds btnLIST beside btnSPEED. panelInfos carries each panel's visibility and
 * size fraction: reset_panel_info or load fill it, save writes it to Layout2, and arrange_controls
 * turns it into grid sizes. initUI reparents the controls, after which arrange_controls waits
 * until top_sized, bot_sized and list_sized have all fired before sizing rows once. toggle_visible
 * keeps the right column's rows and splitters in step with which panels are shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Moto_DR_Player;
using Properties = Moto_DR_Player.Properties;

namespace WindowsLayout
{
    class UILayoutVertical : UILayout
    {
        /// <summary>
        /// top_sized, bot_sized and list_sized (or reset) set these three flags. arrange_controls
        /// runs only when all three are true and need_init_size is still true, then clears
        /// need_init_size so it lays out just once per init.
        /// </summary>
        public bool top_area_init_done = false;
        public bool bot_area_init_done = false;
        public bool list_area_init_done = false;
        public bool need_init_size = true;
        public Grid leftArea;
        public Grid rightArea;
        public Grid listArea;
        public GridSplitter splitterMAIN;
        public GridSplitter splitterMAP;
        public GridSplitter splitterLIST;
        public GridSplitter splitterGRAPH;

        /// <summary>
        /// Ordered map, graph, list. arrange_controls fills it; until then it is empty and
        /// toggle_visible does nothing.
        /// </summary>
        private List<ViewSplitter> viewSplitters = new List<ViewSplitter>();

        /// <summary>
        /// Pairs a right-column panel and the splitter below it with their RowDefinitions, so
        /// toggle_visible can remove and reinsert the same row objects. The *_column fields hold
        /// rows, not columns.
        /// </summary>
        class ViewSplitter
        {
            public UIElement control;
            public RowDefinition control_column;
            public GridSplitter gridSplitter;
            public RowDefinition gridSplitter_column;
        }

        /// <summary>
        /// Entries by index: 0 left column width, 1 sub, 2 map, 3 graph, 4 list width, 5 speed
        /// width, 6 list row height. A size of -1 at index 1 makes arrange_controls split the left
        /// rows in half.
        /// </summary>
        private List<PanelInfo> panelInfos = new List<PanelInfo>();

        public UILayoutVertical()
        {
            reset_panel_info();

        }

        public override void full_screen()
        {
            // playBar is taken out of leftArea before the base call, so it is free to be placed
            // elsewhere.
            leftArea.Children.Remove(main.playBar);
            base.full_screen();
        }

        public override void unfull_screen()
        {
            // A WPF element can have only one logical parent, so playBar is detached from any Grid
            // holding it before it is added back to leftArea.
            if(main.playBar.Parent != null)
            {
                Grid parent = main.playBar.Parent as Grid;
                if (parent != null)
                    parent.Children.Remove(main.playBar);
            }
            leftArea.Children.Add(main.playBar);
            base.unfull_screen();
            // Row 3 is the playBar row that initLeftArea also uses.
            Grid.SetRow(main.playBar, 3);
        }

        private void reset_panel_info()
        {
            panelInfos.Clear();
            panelInfos.AddRange(new PanelInfo[]{               
                new PanelInfo(){ /* Main */ visible = true, size_percent = 0.6 },
                new PanelInfo(){ /* Sub */  visible = true, size_percent = -1 },
                new PanelInfo(){ /* Map */ visible = true, size_percent = 0.5 },
                new PanelInfo(){ /* Graph */ visible = true, size_percent = 0.25 },
                
                new PanelInfo(){ /*List*/ visible = true, size_percent = 0.7 },
                new PanelInfo(){ /*Speed*/visible = true, size_percent = 0.3 },
                
                new PanelInfo(){ /*List height*/visible = true, size_percent = 0.25 },
                });
        }

        public override void save(bool with_serialize)
        {
            panelInfos[0].visible = true;
            // The 4-pixel splitter column is excluded, e.g. 600 / (1004 - 4) = 0.6, which
            // InitializePanelInfo reuses as a star weight.
            panelInfos[0].size_percent = leftArea.ActualWidth / (AppArea.ActualWidth - 4);
            panelInfos[1].visible = btnSUB.Visibility == Visibility.Visible;
            // The splitter row 1 and the playBar row 3 are left out, so the fraction stored at
            // index 1 is row 2's share of the space btnMAIN and btnSUB split.
            double total_height = leftArea.ActualHeight - leftArea.RowDefinitions[1].ActualHeight - leftArea.RowDefinitions[3].ActualHeight;
            panelInfos[1].size_percent = leftArea.RowDefinitions[2].ActualHeight / total_height;


            panelInfos[2].visible = btnMAP.Visibility == Visibility.Visible;
            // 8 pixels are taken off for the two 4-pixel splitter rows in rightArea.
            panelInfos[2].size_percent = btnMAP.ActualHeight/(rightArea.ActualHeight - 8);

            panelInfos[3].visible = btnGRAPH.Visibility == Visibility.Visible;
            panelInfos[3].size_percent = btnGRAPH.ActualHeight/ (rightArea.ActualHeight - 8);

            panelInfos[4].visible = true;
            // 4 pixels are taken off for listArea's splitter column.
            panelInfos[4].size_percent = btnLIST.ActualWidth/ (listArea.ActualWidth - 4);
            panelInfos[5].visible = btnSPEED.Visibility == Visibility.Visible;
            panelInfos[5].size_percent = btnSPEED.ActualWidth/ (listArea.ActualWidth - 4);
            // Index 6 is the list row's height share, taken from btnLIST's height.
            panelInfos[6].size_percent = btnLIST.ActualHeight / (rightArea.ActualHeight - 8);

            // Produces text such as "1,0.6;1,0.4;..." with "R" and the invariant culture, so load
            // parses back the same doubles whatever the user's locale.
            var builder = new StringBuilder();
            foreach (var info in panelInfos)
            {
                if (builder.Length > 0) builder.Append(';');
                builder.Append(info.visible ? "1" : "0");
                builder.Append(',');
                builder.Append(info.size_percent.ToString("R", CultureInfo.InvariantCulture));
            }
            Properties.Settings.Default.Layout2 = builder.ToString();
            Properties.Settings.Default.Save();
        }

        public override void load()
        {
            // When the setting is empty, panelInfos keeps the defaults from the constructor.
            if (!String.IsNullOrEmpty(Properties.Settings.Default.Layout2))
            {
                var loaded = new List<PanelInfo>();
                foreach (var item in Properties.Settings.Default.Layout2.Split(';'))
                {
                    var parts = item.Split(',');
                    double size;
                    // One malformed entry abandons the whole load and leaves the current
                    // panelInfos untouched.
                    if (parts.Length != 2 || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                        return;
                    loaded.Add(new PanelInfo() { visible = parts[0] == "1", size_percent = size });
                }
                // Six entries are still accepted; arrange_controls then appends a default index 6.
                if (loaded.Count < 6) return;
                panelInfos = loaded;
            }            
        }

        public override void initUI()
        {
            InitializePanelInfo(true);
        }

        /// <summary>
        /// Hidden children are made visible again before the three grids are cleared, so they carry
        /// no hidden state into another layout.
        /// </summary>
        public override void remove_child()
        {
            foreach(var x in leftArea.Children)
            {
                ((UIElement)x).Visibility = Visibility.Visible;
            }
            foreach (UIElement x in rightArea.Children)
            {
                x.Visibility = Visibility.Visible;
            }
            foreach (UIElement x in listArea.Children)
            {
                x.Visibility = Visibility.Visible;
            }
            leftArea.Children.Clear();
            rightArea.Children.Clear();
            listArea.Children.Clear();
        }

        private void InitializePanelInfo(bool forInit)
        {
            // The flags are cleared so arrange_controls waits for fresh size notifications from
            // the rebuilt areas.
            top_area_init_done = false;
            bot_area_init_done = false;
            list_area_init_done = false;
            need_init_size = true;

            AppArea.ColumnDefinitions.Clear();
            var newColumn = new ColumnDefinition();
            // The star weights come from the saved fraction, e.g. 0.6 and 0.4 give the left column
            // 60% of the width left over after the 4-pixel splitter column.
            newColumn.Width = new GridLength(panelInfos[0].size_percent, GridUnitType.Star);
            newColumn.MinWidth = 340;
            AppArea.ColumnDefinitions.Add(newColumn);
            newColumn = new ColumnDefinition();
            newColumn.Width = new GridLength(4, GridUnitType.Pixel);
            AppArea.ColumnDefinitions.Add(newColumn);
            newColumn = new ColumnDefinition();
            newColumn.Width = new GridLength(1- panelInfos[0].size_percent, GridUnitType.Star);
            newColumn.MinWidth = 434;
            AppArea.ColumnDefinitions.Add(newColumn);

            leftArea.Visibility = Visibility.Visible;
            rightArea.Visibility = Visibility.Visible;

            foreach (var x in leftArea.Children)
            {
                ((FrameworkElement)x).Visibility = Visibility.Visible;
            }
            foreach (FrameworkElement x in rightArea.Children)
            {
                x.Visibility = Visibility.Visible;
            }
            foreach (FrameworkElement x in listArea.Children)
            {
                x.Visibility = Visibility.Visible;
            }
            // Uses whatever viewSplitters the last arrange_controls built; on the first init the
            // list is empty and this does nothing.
            toggle_visible();

            initLeftArea();
            initBottomArea();            
        }

        /// <summary>
        /// Puts btnMAIN in row 0, the splitter in row 1, btnSUB in row 2 and playBar in row 3.
        /// leftArea must already have these four rows, because arrange_controls and save index them
        /// directly.
        /// </summary>
        private void initLeftArea()
        {
            leftArea.Children.Clear();
            leftArea.Children.Add(splitterMAIN);
            leftArea.Children.Add(btnSUB);
            leftArea.Children.Add(btnMAIN);            
            Grid.SetRow(splitterMAIN, 1);
            Grid.SetRow(btnMAIN, 0);
            Grid.SetRow(btnSUB, 2);
            splitterMAIN.VerticalAlignment = VerticalAlignment.Top;
            // With PreviousAndNext, dragging splitterMAIN resizes rows 0 and 2 around it.
            splitterMAIN.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
            leftArea.Children.Add(main.playBar);
            Grid.SetRow(main.playBar, 3);
            leftArea.UpdateLayout();
            leftArea.InvalidateMeasure();
            leftArea.InvalidateArrange();
        }

        /// <summary>
        /// listArea becomes a child of rightArea; its own columns 0, 1 and 2 hold btnLIST,
        /// splitterLIST and btnSPEED.
        /// </summary>
        private void initBottomArea()
        {
            rightArea.Children.Clear();
            listArea.Children.Clear();
            rightArea.Children.Add(splitterMAP);
            rightArea.Children.Add(splitterGRAPH);
            listArea.Children.Add(splitterLIST);

            rightArea.Children.Add(btnMAP);
            rightArea.Children.Add(btnGRAPH);
            rightArea.Children.Add(listArea);

            listArea.Children.Add(btnSPEED);
            listArea.Children.Add(btnLIST);

            // Spans left over from earlier toggles are reset to one cell; arrange_controls widens
            // them again where a panel is hidden.
            Grid.SetColumnSpan(btnMAP, 1);
            
            Grid.SetColumnSpan(btnLIST, 1);
            Grid.SetColumnSpan(btnSPEED, 1);
            Grid.SetColumnSpan(btnGRAPH, 1);
            Grid.SetColumnSpan(btnMAIN, 1);
            Grid.SetColumnSpan(btnSUB, 1);

            Grid.SetRowSpan(btnMAIN, 1);
            Grid.SetRowSpan(btnSUB, 1);
        }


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

        public void list_sized()
        {
            list_area_init_done = true;
            arrange_controls();
        }

        /// <summary>
        /// Restores default sizes and rebuilds the layout, then sets all three flags so
        /// arrange_controls runs at once without waiting for size notifications.
        /// </summary>
        public override void reset()
        {
            reset_panel_info();
            initUI();
            top_area_init_done = true;
            bot_area_init_done = true;
            list_area_init_done = true;
            need_init_size = true;
            arrange_controls();
        }

        public override void arrange_controls()
        {
            if (!top_area_init_done || !bot_area_init_done || !list_area_init_done || !need_init_size) return;
            need_init_size = false;

            viewSplitters.Clear();
            // The list entry has no splitter because it is always the last row.
            viewSplitters.AddRange(new ViewSplitter[] {
                new ViewSplitter(){ control = btnMAP, gridSplitter = splitterMAP },
                new ViewSplitter(){ control = btnGRAPH, gridSplitter = splitterGRAPH },
                new ViewSplitter(){ control = listArea, gridSplitter = null },
             });

            btnSUB.Margin = new Thickness(0, 0, 0, 0);

            double MainHeight = panelInfos[1].size_percent;
            double SubHeight = 0;
            // Reads the declared heights of rows 1 and 3, unlike save, which uses ActualHeight.
            // Example: 800 - 4 - 60 = 736; with -1 each row gets 368, and with 0.6 row 2 gets
            // 441.6 and row 0 gets 294.4.
            double total_height = leftArea.ActualHeight - leftArea.RowDefinitions[1].Height.Value - leftArea.RowDefinitions[3].Height.Value;
            if (MainHeight < 0)
            {
                MainHeight = total_height / 2;
            }
            else
            {
                MainHeight = total_height * MainHeight;
            }
            SubHeight = total_height - MainHeight;            

            // Layout strings with only six entries get a list height of 0.25 appended.
            if (panelInfos.Count == 6) panelInfos.Add(new PanelInfo() { size_percent = 0.25 });

            // Five fresh rows: map, splitter, graph, splitter, list. toggle_visible then removes
            // the rows of panels that are hidden.
            rightArea.RowDefinitions.Clear();
            rightArea.RowDefinitions.Add(new RowDefinition());
            rightArea.RowDefinitions.Add(new RowDefinition());
            rightArea.RowDefinitions.Add(new RowDefinition());
            rightArea.RowDefinitions.Add(new RowDefinition());
            rightArea.RowDefinitions.Add(new RowDefinition());

            // These pixel values act only as star weights, so only their ratio matters. Row 0
            // (btnMAIN) gets SubHeight and row 2 (btnSUB) gets MainHeight.
            leftArea.RowDefinitions[0].Height = new GridLength(SubHeight, GridUnitType.Star);
            leftArea.RowDefinitions[0].MinHeight = 150;
            leftArea.RowDefinitions[2].Height = new GridLength(MainHeight, GridUnitType.Star);
            leftArea.RowDefinitions[2].MinHeight = 150;

            // With the defaults 0.5, 0.25 and 0.25, the map gets half of the height left after the
            // two 4-pixel splitter rows.
            rightArea.RowDefinitions[0].Height = new GridLength(panelInfos[2].size_percent, GridUnitType.Star);
            rightArea.RowDefinitions[0].MinHeight = 100;
            rightArea.RowDefinitions[1].Height = new GridLength(4, GridUnitType.Pixel);
            rightArea.RowDefinitions[2].Height = new GridLength(panelInfos[3].size_percent, GridUnitType.Star);
            rightArea.RowDefinitions[2].MinHeight = 100;
            rightArea.RowDefinitions[3].Height = new GridLength(4, GridUnitType.Pixel);
            rightArea.RowDefinitions[4].Height = new GridLength(panelInfos[6].size_percent, GridUnitType.Star);
            rightArea.RowDefinitions[4].MinHeight = 185;

            // Relies on listArea already having three columns, with column 1 holding splitterLIST.
            listArea.ColumnDefinitions[0].Width = new GridLength(panelInfos[4].size_percent, GridUnitType.Star);
            listArea.ColumnDefinitions[0].MinWidth = 320;
            listArea.ColumnDefinitions[2].Width = new GridLength(panelInfos[5].size_percent, GridUnitType.Star);
            listArea.ColumnDefinitions[2].MinWidth = 110;

            // These RowDefinition references let toggle_visible remove and restore exactly these
            // rows later.
            viewSplitters[0].control_column = rightArea.RowDefinitions[0];
            viewSplitters[1].control_column = rightArea.RowDefinitions[2];
            viewSplitters[2].control_column = rightArea.RowDefinitions[4];
            viewSplitters[0].gridSplitter_column = rightArea.RowDefinitions[1];
            viewSplitters[1].gridSplitter_column = rightArea.RowDefinitions[3];
            viewSplitters[2].gridSplitter_column = null;
            
            Grid.SetRow(btnMAP, 0);
            Grid.SetRow(btnGRAPH, 2);
            
            Grid.SetRowSpan(btnMAIN, 1);
            Grid.SetRowSpan(btnMAP, 1);
            
            Grid.SetRow(listArea, 4);


            Grid.SetRow(splitterMAP, 1);
            Grid.SetRow(splitterGRAPH, 3);

            Grid.SetColumn(btnLIST, 0);
            Grid.SetColumn(btnSPEED, 2);

            Grid.SetColumn(splitterLIST, 1);
            // When sub is hidden, btnMAIN spans rows 0 to 2, covering the splitter and btnSUB's
            // row.
            if (!panelInfos[1].visible)
            {
                Grid.SetRowSpan(btnMAIN, 3);
            }
            else
            {
                Grid.SetRowSpan(btnMAIN, 1);
            }

            // On the first init btnSUB is always shown; showSubIfNeed later clears the flag and
            // applies the saved visibility.
            if (is_first_time_init)
            {
                btnSUB.Visibility = Visibility.Visible;
            }
            else
            {
                btnSUB.Visibility = panelInfos[1].visible ? Visibility.Visible : Visibility.Hidden;
            }

            if (!panelInfos[2].visible)
            {
                btnMAP.Visibility = Visibility.Hidden;
            }
            else
            {
                btnMAP.Visibility = Visibility.Visible;
            }

            if (!panelInfos[3].visible)
            {
                btnGRAPH.Visibility = Visibility.Hidden;
            }
            else
            {
                btnGRAPH.Visibility = Visibility.Visible;
            }

            // When speed is hidden, btnLIST spans all three listArea columns.
            if (!panelInfos[5].visible)
            {
                btnSPEED.Visibility = Visibility.Hidden;
                Grid.SetColumnSpan(btnLIST, 3);
            }
            else
            {
                btnSPEED.Visibility = Visibility.Visible;
                Grid.SetColumnSpan(btnLIST, 1);
            }

            // Runs after the visibilities are set, so the rows and splitters of hidden panels are
            // removed.
            toggle_visible();
            // Lets the main window's panel menu reflect the visibilities just applied.
            MainWindow.main.UpdatePanelMenu();
        }

        public override void showSubIfNeed()
        {
            // From here on, arrange_controls takes btnSUB's visibility from panelInfos.
            is_first_time_init = false;
            btnSUB.Visibility = panelInfos[1].visible ? Visibility.Visible : Visibility.Hidden;

            toggle_visible();
        }

        /// <summary>
        /// Any other ToggleItem, including a list toggle, is ignored.
        /// </summary>
        internal override void toggle(LayoutManager.ToggleItem toggle, bool visible)
        {
            switch (toggle)
            {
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
                default:
                    break;
            }
        }

        public override void toggle_map(bool visible)
        {
            if (!visible)
            {
                btnMAP.Visibility = Visibility.Hidden;
            }
            else
            {
                btnMAP.Visibility = Visibility.Visible;
            }
            toggle_visible();
        }

        /// <summary>
        /// The left area keeps its rows, so toggle_visible is not needed; btnMAIN just spans over
        /// the hidden btnSUB's space.
        /// </summary>
        public override void toggle_sub(bool visible)
        {
            if (!visible)
            {
                btnSUB.Visibility = Visibility.Hidden;
                Grid.SetRowSpan(btnMAIN, 3);
            }
            else
            {
                btnSUB.Visibility = Visibility.Visible;
                Grid.SetRowSpan(btnMAIN, 1);
            }
        }

        /// <summary>
        /// Only listArea's column spans change, so the right column's rows are left alone.
        /// </summary>
        public override void toggle_speed(bool visible)
        {
            if (!visible)
            {
                btnSPEED.Visibility = Visibility.Hidden;
                Grid.SetColumnSpan(btnLIST, 3);
            }
            else
            {
                btnSPEED.Visibility = Visibility.Visible;
                Grid.SetColumnSpan(btnLIST, 1);
            }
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
        /// The first pass restores or removes each entry's rows, with i advancing by 2 per visible
        /// panel. The second pass numbers the visible controls and drops the splitter under the
        /// last visible one. Example: map hidden, graph and list shown gives i = 4; graph goes to
        /// row 0 with its splitter in row 1, and list goes to row 2 with no splitter after it.
        /// </summary>
        private void toggle_visible()
        {
            int i = 0;
            var rightAreaRowColumns = rightArea.RowDefinitions;
            var rightAreaChildren = rightArea.Children;

            foreach (var viewSplitter in viewSplitters)
            {
                if (viewSplitter.control.Visibility == Visibility.Visible)
                {
                    if (!rightAreaRowColumns.Contains(viewSplitter.control_column))
                    {
                        // Inserting at i puts the row after the rows of the visible panels above
                        // it, in the original order.
                        rightAreaRowColumns.Insert(i, viewSplitter.control_column);
                    }
                    if ( viewSplitter.gridSplitter_column != null && !rightAreaRowColumns.Contains(viewSplitter.gridSplitter_column))
                    {
                        rightAreaRowColumns.Insert(i+1, viewSplitter.gridSplitter_column);
                    }
                    if(viewSplitter.gridSplitter!=null && !rightAreaChildren.Contains(viewSplitter.gridSplitter))
                    {
                        rightAreaChildren.Add(viewSplitter.gridSplitter);
                    }
                    // Each visible panel accounts for two slots, its own row and its splitter row,
                    // even when it has no splitter.
                    i += 2;
                }
                else
                {
                    if (rightAreaRowColumns.Contains(viewSplitter.control_column))
                    {
                        rightAreaRowColumns.Remove(viewSplitter.control_column);
                    }
                    if(viewSplitter.gridSplitter_column != null && rightAreaRowColumns.Contains(viewSplitter.gridSplitter_column))
                    {
                        rightAreaRowColumns.Remove(viewSplitter.gridSplitter_column);
                    }
                    if(viewSplitter.gridSplitter!=null && rightAreaChildren.Contains(viewSplitter.gridSplitter))
                    {
                        rightAreaChildren.Remove(viewSplitter.gridSplitter);
                    }
                }
            }

            int j = 0;
            int Count = viewSplitters.Count * 2;
            for (int k = 0; k < Count; k += 2)
            {
                var viewSplitter = viewSplitters[k / 2];
                if (viewSplitter.control.Visibility == Visibility.Visible)
                {
                    Grid.SetRow(viewSplitter.control, j);
                    // j + 2 >= i marks the last visible panel, whose trailing splitter would
                    // otherwise resize against nothing below it.
                    if(j+2 >= i)
                    {
                        if (viewSplitter.gridSplitter_column != null && rightAreaRowColumns.Contains(viewSplitter.gridSplitter_column))
                        {
                            rightAreaRowColumns.Remove(viewSplitter.gridSplitter_column);
                        }
                        if (viewSplitter.gridSplitter != null && rightAreaChildren.Contains(viewSplitter.gridSplitter))
                        {
                            rightAreaChildren.Remove(viewSplitter.gridSplitter);
                        }
                    }
                    else if(viewSplitter.gridSplitter!=null)
                    {
                        // Other visible panels get their splitter in the row just below them.
                        Grid.SetRow(viewSplitter.gridSplitter, j + 1);
                    }
                    j += 2;
                }
            }
        }

    }
}
