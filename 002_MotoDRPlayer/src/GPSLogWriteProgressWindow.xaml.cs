/*
 * Shows progress of a GPS log write in a window that the caller drives through public methods. The
 * caller resets it before a run, sets the bar value and a formatted message as work goes on, and
 * hides it when done. Every close request is refused, so the same instance can be shown again, and
 * minimizing it also minimizes its owner. The abort button sets the IsCancel dependency property,
 * hides the window and raises cancelGPS, so the caller can either poll IsCancel or handle the
 * event.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Moto_DR_Player.Properties;
using System.Windows.Input;
using System.Timers;
using System.ComponentModel;

namespace Moto_DR_Player
{
    /// <summary>
    /// GPSLogWriteProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class GPSLogWriteProgressWindow : Window
    {
        public GPSLogWriteProgressWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void GPSLogWrite_ProgressReset()
        {
            // Clears a cancel left from an earlier run, because IsCancel stays true until this
            // reset.
            IsCancel = false;
            ExecuteProgress.Value = 0;
        }
        public void GPSLogWrite_ProgressSet(double value)
        {
            ExecuteProgress.Value = value;
        }
        public void GPSLogWrite_ProgressMsgSet(string value)
        {
            // The value is inserted into the resource text GPSLog_Msg1 through string.Format.
            ProgressLabel.Text = string.Format(Properties.Resources.GPSLog_Msg1, value);
        }
        public void GPSLogWrite_ProgressClose()
        {
            // Hides rather than closes, since the Closing handler refuses every close.
            this.Visibility = Visibility.Hidden;
        }
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // This refuses every close, including one from the close command, so the window object
            // is never destroyed through closing.
            e.Cancel = true;
        }

        private void MetroWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                // With no owner set, only this window is minimized.
                if (Owner != null) Owner.WindowState = System.Windows.WindowState.Minimized;
            }
        }


        public bool IsCancel { get => (bool)GetValue(IsCancelProperty); set => SetValue(IsCancelProperty, value); }
        /// <summary>
        /// The default is false, and OnIsCancelChanged runs on each change but does nothing.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register("IsCancel", typeof(bool), typeof(GPSLogWriteProgressWindow), new PropertyMetadata(false, OnIsCancelChanged));
        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The close command is always enabled, yet its close request is refused in
            // MetroWindow_Closing.
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
        public event EventHandler cancelGPS;
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            GPSLogWrite_ProgressClose();
            // IsCancel is set and the window is hidden before handlers run, so they already see
            // the cancel. The null check skips the call when nobody subscribed.
            cancelGPS?.Invoke(this, e);
        }
    }
}
