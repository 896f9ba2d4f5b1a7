/*
 * Confirmation dialog whose result is read from IsCancel after it closes. The execute button
 * closes with IsCancel false and the abort button with it true. Any other close, such as the bound
 * close command, passes through the Closing handler and ends with IsCancel true. Minimizing the
 * dialog also minimizes its owner.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Moto_DR_Player.ListViewer
{
    public partial class ClearFileListConfirmWindow : Window
    {
        /// <summary>
        /// Set by the two buttons just before closing, so the Closing handler keeps the result they
        /// chose.
        /// </summary>
        private bool _force_close = false;

        public ClearFileListConfirmWindow()
        {
            this.InitializeComponent();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsCancel = false;
            this._force_close = false;
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A button chose the result; any other close falls through and counts as cancel.
            if (this._force_close) return;
            this.IsCancel = true;
        }

        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            this._force_close = true;
            this.IsCancel = false;
            base.Close();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            this._force_close = true;
            this.IsCancel = true;
            base.Close();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized) {
                // 親をエミュレート
                if (this.Owner != null) {
                    this.Owner.WindowState = WindowState.Minimized;
                }
            }
        }


        public bool IsCancel { get; set; }

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Always enabled, so the bound command can run at any time.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            // Raises Closing with _force_close still false, so IsCancel ends true.
            System.Windows.SystemCommands.CloseWindow(this);
        }
    }
}
