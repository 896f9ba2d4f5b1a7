/*
 * Progress window for a file-lock operation, with a cancellation flag exposed as the IsCancel
 * dependency property. Callers start with FileLock_ProgressReset, then push the bar value and the
 * status message through the two set methods. The abort button and the close command both go
 * through the normal close path, where MetroWindow_Closing raises IsCancel. FileLock_ProgressClose
 * raises the flag without closing the window.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Moto_DR_Player
{
    /// <summary>
    /// FileLockProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FileLockProgressWindow : Window
    {
        public FileLockProgressWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void FileLock_ProgressReset()
        {
            // The flag is cleared here because nothing else sets it back to false; a reused window
            // would otherwise report cancellation from the start.
            IsCancel = false;
            ExecuteProgress.Value = 0;
        }

        public void FileLock_ProgressSet(double value)
        {
            ExecuteProgress.Value = value;
        }

        public void FileLock_ProgressMsgSet(string value)
        {
            // The resource text is a format template, and value is inserted into it by
            // string.Format.
            ProgressLabel.Text = string.Format(Moto_DR_Player.Properties.Resources.FileLock_Execute_Title2, value);
        }

        public void FileLock_ProgressClose()
        {
            // Only marks the operation cancelled; the window stays open.
            IsCancel = true;
        }

        #region 依賴屬性
        /// <summary>
        /// Defaults to false, so a newly created window starts uncancelled.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty =
        DependencyProperty.Register("IsCancel", typeof(Boolean), typeof(FileLockProgressWindow), new PropertyMetadata(false, OnIsCancelChanged));

        public Boolean IsCancel
        {
            get { return (Boolean)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }
        #endregion

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Whatever closes the window, code that reads IsCancel sees the cancellation.
            IsCancel = true;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The bound close command is enabled unconditionally.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
    }
}
