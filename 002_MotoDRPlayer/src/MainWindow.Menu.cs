using System.Windows;
using Moto_DR_Player.MenuFuction.GPSLogSaveWindow;
using Moto_DR_Player.MenuFuction.MvMixWindow;

namespace Moto_DR_Player
{
    /// <summary>
    /// The menu windows: GPS log, combining videos, camera settings, about, sensor guide, and the
    /// map language setting.
    /// </summary>
    public partial class MainWindow
    {
        // These windows only hide when closed, so each is made once and shown again.
        private GPSLogSaveWindow gpsLogSaveWindow;
        private MvMixWindow mvMixWindow;
        private SettingWindow settingWindow;
        private SensorGuideWindow sensorGuideWindow;

        /// <summary>
        /// The log is taken from the days of the record type the playlist shows.
        /// </summary>
        private void MnGPSLog_Click(object sender, RoutedEventArgs e)
        {
            if (gpsLogSaveWindow == null)
            {
                gpsLogSaveWindow = new GPSLogSaveWindow { Owner = this };
            }
            gpsLogSaveWindow.EDRFolderSelect = SingletonClass.GetInstance().GetDataFolderPath();
            gpsLogSaveWindow.EDRListSelect = rbImpact.IsChecked == true ? VideoType.Impact
                : rbManual.IsChecked == true ? VideoType.Manual : VideoType.Always;
            gpsLogSaveWindow.GPSLogSave_Reset();
            gpsLogSaveWindow.ShowDialog();
        }

        /// <summary>
        /// The mix window makes, shows and cancels its own progress window.
        /// </summary>
        private void MnMix_Click(object sender, RoutedEventArgs e)
        {
            if (mvMixWindow == null)
            {
                mvMixWindow = new MvMixWindow { Owner = this };
            }
            mvMixWindow.MvMix_Reset(SingletonClass.GetInstance().GetDataFolderPath());
            mvMixWindow.ShowDialog();
        }

        /// <summary>
        /// FENLEVEL_DVR_SETTINGS.ini is read and written beside the data folder, so the item is
        /// enabled once a folder is loaded.
        /// </summary>
        private void MnSetting_Click(object sender, RoutedEventArgs e)
        {
            if (settingWindow == null)
            {
                settingWindow = new SettingWindow { Owner = this };
            }
            settingWindow.Setting_Reset(SingletonClass.GetInstance().GetDataFolderPath());
            settingWindow.ShowDialog();
        }

        private void MnAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutWin { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The guide stays open beside the player; its close request hides it.
        /// </summary>
        private void MnSensorGuide_Click(object sender, RoutedEventArgs e)
        {
            if (sensorGuideWindow == null)
            {
                sensorGuideWindow = new SensorGuideWindow(() => sensorGuideWindow.SensorGuideWindow_Closing()) { Owner = this };
            }
            sensorGuideWindow.SensorGuide_Reset();
            sensorGuideWindow.Show();
        }

        /// <summary>
        /// The map page is chosen by language when navigating, so the map is navigated again.
        /// </summary>
        private void MapLanguage_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.LANGUAGE = (string)((FrameworkElement)sender).Tag;
            Properties.Settings.Default.Save();
            mapViewer.navigateStart();
            UpdateSettingMenu();
        }

        partial void UpdateSettingMenu()
        {
            menuLangAuto.IsChecked = Properties.Settings.Default.LANGUAGE == "";
            menuLangJa.IsChecked = Properties.Settings.Default.LANGUAGE == "ja-JP";
            menuLangEn.IsChecked = Properties.Settings.Default.LANGUAGE == "en-US";
        }
    }
}
