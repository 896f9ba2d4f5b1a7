/*
 * Shows file-copy progress and lets the user cancel. The caller resets the window, then updates
 * the bar value and the message text. Before closing the window from code, the caller calls
 * FileCopy_ProgressClose so that closing does not count as a user cancel. Any other close raises
 * OnCancel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Moto_DR_Player
{
    /// <summary>
    /// FileCopyProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FileCopyProgressWindow : Window
    {
        /// <summary>
        /// Set only by FileCopy_ProgressClose, and read in the Closing handler to tell a closing
        /// from code apart from a close by the user.
        /// </summary>
        private bool forceClose = false;

        public FileCopyProgressWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void FileCopy_ProgressReset()
        {
            // Clears the IsCancel flag, which the Closing handler sets.
            this.IsCancel = false;
            ExecuteProgress.Value = 0;
        }

        public void FileCopy_ProgressSet(double value)
        {
            ExecuteProgress.Value = value;
        }
        public void FileCopy_ProgressMsgSet(string value)
        {
            ProgressLabel.Text = string.Format(Properties.Resources.FileCopy_Msg1, value);
        }

        public void FileCopy_ProgressClose()
        {
            // This only sets the flag and does not close the window, so the caller must still
            // close it afterwards.
            forceClose = true;
        }

        public static readonly DependencyProperty
            IsCancelProperty = DependencyProperty.Register(
                "IsCancel", typeof(bool), typeof(FileCopyProgressWindow),
                new PropertyMetadata(false, OnIsCancelChanged));
        public event EventHandler OnCancel;

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // IsCancel becomes true on every close, forced ones included.
            this.IsCancel = true;

            if (forceClose)
            {
                return;
            }
            // The CancelEventArgs is passed through as the event args.
            OnCancel?.Invoke(this, e);
        }

        private void MetroWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // Owner is null when the window was shown without an owner.
                if (Owner != null)
                {
                    Owner.WindowState = WindowState.Minimized;
                }
            }
            else if (WindowState == WindowState.Normal)
            {
                // 最小化/最大化から戻ったら何もする必要はないけど、一応。
            }
        }

        public bool IsCancel
        {
            get { return (bool)this.GetValue(IsCancelProperty); }
            set { this.SetValue(IsCancelProperty, value); }
        }


        static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            // This goes through MetroWindow_Closing, so a close command raises OnCancel unless
            // FileCopy_ProgressClose was called first.
            SystemCommands.CloseWindow(this);
        }
    }
}
