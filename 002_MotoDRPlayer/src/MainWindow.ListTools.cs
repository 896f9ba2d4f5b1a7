using System.Windows;

namespace Moto_DR_Player
{
    /// <summary>
    /// The list tools: delete and lock modes, back up, clearing the list and opening Explorer.
    /// </summary>
    public partial class MainWindow
    {
        private void DeleteMode_Click(object sender, RoutedEventArgs e)
        {
        }

        private void LockMode_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ListOK_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ListCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ListCheck_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ClearList_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OpenInExplorer_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MnBackUp_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
