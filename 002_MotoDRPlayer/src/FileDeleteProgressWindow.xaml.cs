/*
 * Shows deletion progress as a bar and a formatted message, both set by the caller through the
 * public methods. IsCancel is a dependency-property flag that starts false. It becomes true when
 * the window begins closing or when FileDelete_ProgressClose is called. Only
 * FileDelete_ProgressReset sets it back to false.
 */
using Moto_DR_Player.Properties;
using System.Windows;
using System.Windows.Input;

namespace Moto_DR_Player
{
    /// <summary>
    /// FileDeleteProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FileDeleteProgressWindow : Window
    {
        public FileDeleteProgressWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Call this before a new run, because nothing else clears IsCancel once a close or
        /// FileDelete_ProgressClose has set it.
        /// </summary>
        public void FileDelete_ProgressReset()
        {
            IsCancel = false;

            ExecuteProgress.Value = 0.0f;
        }

        /// <summary>
        /// Writes the value straight to the bar without any scaling.
        /// </summary>
        public void FileDelete_ProgressSet(double value)
        {
            ExecuteProgress.Value = value;
        }

        public void FileDelete_ProgressMsgSet(string value)
        {
            ProgressLabel.Text = string.Format(Properties.Resources.FileDel_Execute_Msg3, value);
        }

        /// <summary>
        /// Only raises the cancel flag and leaves the window open.
        /// </summary>
        public void FileDelete_ProgressClose()
        {
            IsCancel = true;
        }

        public bool IsCancel
        {
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        /// <summary>
        /// Registered as a dependency property defaulting to false, so WPF bindings can observe it.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.Register("IsCancel", typeof(bool), typeof(FileDeleteProgressWindow), new PropertyMetadata(false, new PropertyChangedCallback(OnIsCancelChanged)));

        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every close, including the close command below, marks the run as cancelled.
        /// </summary>
        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsCancel = true;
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
