/*
 * Shows a confirmation dialog before files are deleted, with the number of selected items and of
 * front/rear files. IsCancel holds the user's answer once the window has closed. It is true after
 * the abort button or any other close, and false only after the execute button. The _force_close
 * flag lets the Closing handler tell button closes apart from the rest.
 */
using Moto_DR_Player.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace Moto_DR_Player
{
    /// <summary>
    /// FileDeleteMsgBoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FileDeleteMsgBoxWindow : Window
    {
        /// <summary>
        /// Set only by the two buttons, so the Closing handler leaves their IsCancel value alone;
        /// any other close still counts as cancel.
        /// </summary>
        bool _force_close;

        public FileDeleteMsgBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Formats the item count into the first warning resource string and the front/rear count
        /// into the second.
        /// </summary>
        public void SetSelectedCount(int numOfItem, int numOfFrontRear)
        {
            txtNumFile.Text = string.Format(Properties.Resources.FileDel_Warnning1, numOfItem);
            txtFontRearNumFile.Text = string.Format(Properties.Resources.FileDel_Warnning2, numOfFrontRear);
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IsCancel = false;
            _force_close = false;
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_force_close)
            {
                return;
            }

            IsCancel = true;
        }

        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close, because Closing runs inside Close and would otherwise overwrite
            // IsCancel with true.
            _force_close = true;
            IsCancel = false;
            this.Close();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            _force_close = true;
            IsCancel = true;
            this.Close();
        }

        public void FileDeleteMsgBox_Reset()
        {
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing this dialog also minimizes its owner, if one is set.
            if (this.WindowState == WindowState.Minimized)
            {
                if (Owner != null)
                {
                    Owner.WindowState = WindowState.Minimized;
                }
            }
        }

        public bool IsCancel { get; set; }

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }


        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            System.Windows.SystemCommands.CloseWindow(this);
        }

    }
}
