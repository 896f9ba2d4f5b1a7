/*
 * Shows the current GPS speed as three digit labels in km/h or mph. A combo box switches the unit,
 * and the choice is stored in the application settings. SpeedUpdate reads the speed for a given
 * GPS index and keeps it in currentSpeed. UpdateSpeedDisplay then converts that value and splits
 * it into hundreds, tens and units, and a unit change redraws the same stored value. Reset turns
 * the labels back to dashes and clears the stored speed, so redraws do nothing until the next
 * SpeedUpdate. The control also tracks mouse hover, raises EDR_Speed_Close from its close button
 * and recolours its border on request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Moto_DR_Player.SpeedViewerUserControl;

namespace Moto_DR_Player
{
    /// <summary>
    /// SpeedViewerUserControl.xaml 的互動邏輯
    /// </summary>
    public partial class SpeedViewerUserControl : UserControl
    {
        public event EventHandler EDR_Speed_Close;
        GPS_SENSOR_DATA m_GPS_SENSOR_DATA;
        /// <summary>
        /// Set true when the pointer enters the control or its grid and false when it leaves, so
        /// owners can read the hover state.
        /// </summary>
        public bool MouseEnterFlg = false;
        SpeedUnitItem speed_kmh;
        SpeedUnitItem speed_mph;
        /// <summary>
        /// Last raw speed from SpeedUpdate; -1 means no reading, which makes UpdateSpeedDisplay
        /// skip drawing.
        /// </summary>
        private float currentSpeed = -1;
        public SpeedViewerUserControl()
        {
            MouseEnterFlg = false;
            InitializeComponent();

           
            speed_kmh = new SpeedUnitItem { SpeedText = "km/h" , OpacityCheck = 1};
            speed_mph = new SpeedUnitItem { SpeedText = "mph" , OpacityCheck = 0};

            SpeedUnitCombobox.Items.Clear();
            var unit = Properties.Settings.Default.SpeedUnit;

            // A stored unit outside 0..1 falls back to km/h, and the defaults above already mark
            // km/h, so the flags are only recomputed for a valid value.
            if (unit >= 2 || unit < 0) unit = 0;
            else
            {
                speed_kmh.OpacityCheck = unit == 0 ? 1 : 0;
                speed_mph.OpacityCheck = unit== 1 ? 1 : 0;
            }

            SpeedUnitCombobox.Items.Add(speed_kmh);
            SpeedUnitCombobox.Items.Add(speed_mph);
            SpeedUnitCombobox.SelectedIndex = unit;
            // Attached after SelectedIndex is set, so the initial selection neither writes back to
            // the settings nor redraws.
            SpeedUnitCombobox.SelectionChanged += SpeedUnitCombobox_SelectionChanged;
        }

        public void Reset()
        {
            SpeedLabelA.Visibility = SpeedLabelB.Visibility = SpeedLabelC.Visibility = Visibility.Visible;
            SpeedLabelA.Content = SpeedLabelB.Content = SpeedLabelC.Content = "-";
            currentSpeed = -1;
        }

        public void SpeedUpdate(int index)
        {
            m_GPS_SENSOR_DATA = GPS_SENSOR_DATA.GetInstance();
            currentSpeed = m_GPS_SENSOR_DATA.GPS[index].Rmc_Data.Speed;
            UpdateSpeedDisplay();
        }

        private void UpdateSpeedDisplay()
        {
            if (currentSpeed == -1) return;

            // Converts the raw GPS speed from knots to km/h; e.g. 40 becomes 74.08.
            double speed = currentSpeed * 1.852;
            // Readings above 700 km/h are dropped and the previous digits stay; this cap also
            // keeps the rounded value below 1000, so three labels suffice.
            if (speed > 700) return;

            Common.runOnUIThread(() =>
            {
                if (SpeedUnitCombobox.SelectedIndex == 1) // Convert to mph if needed
                {
                    speed = speed / 1.60934;
                }

                // For example, 74.08 km/h rounds to 74: A shows 0 but is hidden, B shows 7 and C
                // shows 4; in mph, 74.08 / 1.60934 ≈ 46.03 gives 46.
                int result = (int)Math.Round(speed);

                int t = result / 100;
                SpeedLabelA.Content = t.ToString();
                SpeedLabelA.Visibility = result < 100 ? Visibility.Hidden : Visibility.Visible;
                t = (result % 100) / 10;
                SpeedLabelB.Content = t.ToString();
                SpeedLabelB.Visibility = result < 10 ? Visibility.Hidden : Visibility.Visible;
                t = (result % 100) % 10;
                SpeedLabelC.Content = t.ToString();
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (EDR_Speed_Close != null)
            {
                EDR_Speed_Close(sender, EventArgs.Empty);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseEnterFlg = false;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseEnterFlg = true;
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseEnterFlg = true;
        }

        public void BorderColor(EDR_BorderColor select)
        {
            BrushConverter bc = new BrushConverter();

            // Normal gives a near-black border, Source green, and any other value orange.
            switch (select)
            {
                case EDR_BorderColor.Normal:
                    MainBorder.BorderBrush = (Brush)bc.ConvertFromString("#FF141414");
                    break;
                case EDR_BorderColor.Source:
                    MainBorder.BorderBrush = (Brush)bc.ConvertFromString("#FF00FF33");
                    break;
                default:
                    MainBorder.BorderBrush = (Brush)bc.ConvertFromString("#FFFF9900");
                    break;
            }
        }


        private void SpeedUnitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void SpeedUnitCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Properties.Settings.Default.SpeedUnit = SpeedUnitCombobox.SelectedIndex;
            // Detached while the items are rebuilt, so Clear and the SelectedIndex assignment do
            // not re-enter this handler; the items are re-added so the list picks up the new
            // OpacityCheck values, since SpeedUnitItem raises no change notification.
            SpeedUnitCombobox.SelectionChanged -= SpeedUnitCombobox_SelectionChanged;
            SpeedUnitCombobox.Items.Clear();
            speed_kmh.OpacityCheck = Properties.Settings.Default.SpeedUnit == 0 ? 1 : 0;
            speed_mph.OpacityCheck = Properties.Settings.Default.SpeedUnit == 1 ? 1 : 0;
            SpeedUnitCombobox.Items.Add(speed_kmh);
            SpeedUnitCombobox.Items.Add(speed_mph);
            SpeedUnitCombobox.SelectedIndex = Properties.Settings.Default.SpeedUnit;
            SpeedUnitCombobox.SelectionChanged += SpeedUnitCombobox_SelectionChanged;

            // Redraws the stored speed in the newly chosen unit; after Reset this does nothing.
            UpdateSpeedDisplay();
        }

        private class SpeedUnitItem
        {
            public string SpeedText { set; get; }
            public int OpacityCheck { set; get; }
        }
    }
}
