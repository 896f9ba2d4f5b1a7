using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Moto_DR_Player
{
    /// <summary>
    /// The recordings folder, the day and clip lists, and the GPS and G-sensor panels.
    /// </summary>
    public partial class MainWindow
    {
        private void MnFolder_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ListType_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PrevDate_Click(object sender, RoutedEventArgs e)
        {
        }

        private void NextDate_Click(object sender, RoutedEventArgs e)
        {
        }

        private void listDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void listVideo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
