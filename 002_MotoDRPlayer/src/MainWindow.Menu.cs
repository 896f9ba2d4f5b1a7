using System.Windows;

namespace Moto_DR_Player
{
    /// <summary>
    /// The menu windows: GPS log, combining videos, camera settings, about, sensor guide, and the
    /// speed unit and map language settings.
    /// </summary>
    public partial class MainWindow
    {
        private void MnGPSLog_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MnMix_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MnSetting_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MnAbout_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MnSensorGuide_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SpeedUnit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MapLanguage_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
