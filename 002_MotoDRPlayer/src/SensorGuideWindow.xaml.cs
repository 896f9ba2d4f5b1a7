/*
 * Keeps a guide window that is hidden and reused rather than closed. Every close request reaching
 * Window_Closing is cancelled; if the window was still visible, the callback given to the
 * constructor runs so the caller can react. SensorGuideWindow_Closing hides the window directly,
 * so a later close request skips the callback. Minimizing this window also minimizes its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Timers;
using System.ComponentModel;

namespace Moto_DR_Player
{
    public partial class SensorGuideWindow : Window
    {
        /// <summary>
        /// Set once by the constructor and invoked without a null check.
        /// </summary>
        private Action ClosedAction;

        public SensorGuideWindow(Action onClosed)
        {
            ClosedAction = onClosed;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void SensorGuideWindow_Closing()
        {
            // Hiding here means Window_Closing's visibility test fails, so ClosedAction is not
            // called for this path.
            IsCancel = true;
            this.Visibility = Visibility.Hidden;
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                ClosedAction();
            }

            // Cancelled unconditionally so the same instance stays alive and can be shown again.
            e.Cancel = true;
        }

        public void SensorGuide_Reset()
        {
        }

        private void Window_StateChanged(object sender, System.EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                if (this.Owner != null)
                {
                    // The owner follows this window into the minimized state.
                    this.Owner.WindowState = WindowState.Minimized;
                }

            }
        }

        #region Class property

        public static readonly DependencyProperty IsCancelProperty =
        DependencyProperty.Register(
            "IsCancel",
            typeof(bool),
            typeof(SensorGuideWindow),
            new PropertyMetadata(false, OnIsCancelChanged));

        public bool IsCancel
        {
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Command register
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(
            object sender,
            System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Raises Closing, so the close command also ends up cancelled in Window_Closing.
            SystemCommands.CloseWindow(this);
        }
        #endregion
    }
}
