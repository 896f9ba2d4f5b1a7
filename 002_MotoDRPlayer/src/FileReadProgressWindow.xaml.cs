/*
 * Drives a modal progress window for reading a file: callers reset it, push a 0-based progress
 * value and a step number, then close it through FileRead_ProgressClose. SetTitle chooses the
 * message template that FileRead_ProgressMsgSet later fills, so it must run before any message is
 * set. Closing the window any other way raises OnCancel while it is visible. On every close, the
 * window's offset from a shared center point is stored in static fields that outlive the instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


namespace Moto_DR_Player
{
    /// <summary>
    /// FileReadProgressWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FileReadProgressWindow : Window
    {
        /// <summary>
        /// Static, so the center point and the last recorded offset are shared by every instance of
        /// this window.
        /// </summary>
        public static Point windowsPosCenterParent = new Point(0, 0);
        public static Point windowsPosOffset = new Point(0, 0);

        /// <summary>
        /// Set only by FileRead_ProgressClose; while true, Window_Closing skips the cancel
        /// notification.
        /// </summary>
        public bool ForceClose;

        public event EventHandler OnCancel;
        public bool AllowToClose { get; internal set; } = true;
        string endString = "";

        public FileReadProgressWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        public void FileRead_ProgressReset()
        {
            // SetTitle(1) runs before the message so the step-1 template is in endString when the
            // message is formatted.
            IsCancel = false;
            ExecuteProgress.Value = 0;
            SetTitle(1);
            FileRead_ProgressMsgSet(
                string.Format(Properties.Resources.FileStructure,
                0, 0
                )
                );
        }

        public void FileRead_ProgressSet(double value)
        {
            System.Console.WriteLine("value progress " + value);
            ExecuteProgress.Value = value;
        }


        public void SetTitle(int state)
        {
            // The step is shown against a fixed total of 3.
            txtTitle.Text = string.Format(Properties.Resources.FileRead_Msg, state, "3");
            if (state == 3)
            {
                endString = Properties.Resources.FileRead_Msg3;
            }
            else
            {
                endString = Properties.Resources.FileRead_Msg2;
            }
        }

        public void FileRead_ProgressMsgSet(string value)
        {
            // The value goes into endString first, then that result goes into FileRead_Msg1.
            ProgressLabel.Text = string.Format(Properties.Resources.FileRead_Msg1, string.Format(endString,value));
        }

        public void FileRead_ProgressClose()
        {
            // Any exception from Close is swallowed.
            try
            {
                checkWindowsPosOffset();
                ForceClose = true;
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (ForceClose)
                return;
            checkWindowsPosOffset();
            // Closing is never cancelled here; a user close on a visible window only notifies
            // subscribers through OnCancel.
            if (this.Visibility==Visibility.Visible)
                OnCancel?.Invoke(this, new EventArgs());

        }

        private void checkWindowsPosOffset()
        {
            System.Console.WriteLine("pos now " + Left + "||" + windowsPosCenterParent.X);
            // For example, Left 500 with center X 420 stores an offset X of 80.
            windowsPosOffset.X = Left - windowsPosCenterParent.X;
            windowsPosOffset.Y = Top - windowsPosCenterParent.Y;

        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Minimized:
                    // Minimizing this window also minimizes its owner, if it has one.
                    if (this.Owner != null)
                        this.Owner.WindowState = WindowState.Minimized;
                    break;
                default:
                    break;
            }
        }

        public bool IsCancel
        {
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register("IsCancel", typeof(bool),
          typeof(FileReadProgressWindow), new PropertyMetadata(false, new PropertyChangedCallback(OnIsCancelChanged)));

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {

        }
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

      
    }
}
