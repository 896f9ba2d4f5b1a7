/*
 * Shows progress of an MvMix run in a window driven by the caller through reset, value, message
 * and close methods. Unlike an event-based cancel, the abort button only sets the IsCancel
 * dependency property, so the running code must poll it. The forceClose flag is set by
 * MvMix_ProgressClose and cleared by MvMix_ProgressReset. Closing is always refused, but while
 * forceClose is set, a close request also marks cancel and keeps the window hidden. Minimizing the
 * window also minimizes its owner.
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
    /// MvMixProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MvMixProgressWindow : Window
    {
        public MvMixProgressWindow()
        {
            InitializeComponent();
        }

        // 強制クローズ：変更防止の為に必要
        private bool forceClose = false;
        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void MvMix_ProgressReset()
        {
            IsCancel = false;
            // Without clearing it, a close request during a new run would mark cancel instead of
            // being ignored.
            forceClose = false;
            ExecuteProgress.Value = 0;
        }
        public void MvMix_ProgressSet(double value)
        {
            ExecuteProgress.Value = value;
        }
        public void MvMix_ProgressMsgSet(string value)
        {
            ProgressLabel.Text = string.Format(Properties.Resources.Mix_Execute_Msg3, value);
        }
        public void MvMix_ProgressClose()
        {
            // Set before hiding, so any later close request sets IsCancel and keeps the window
            // hidden.
            forceClose = true;
            this.Visibility = Visibility.Hidden;
        }
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            // The window stays visible and no event is raised here.
            IsCancel = true;
        }
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // The close is refused in every case, so the instance survives for the next reset.
            e.Cancel = true;

            // After MvMix_ProgressClose, a close command sets IsCancel to true and hides the
            // window. Before that, during a run, the same request has no effect.
            if (forceClose == true) // クローズ中
            {
                IsCancel = true;
                this.Visibility = Visibility.Hidden;
            }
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
        /// The default is false, and the change callback is empty.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register("IsCancel", typeof(bool), typeof(MvMixProgressWindow), new PropertyMetadata(false, OnIsCancelChanged));
        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            // Because of the Closing handler, this only hides the window and sets the cancel flag
            // after MvMix_ProgressClose; otherwise it changes nothing.
            SystemCommands.CloseWindow(this);
        }
    }
}
