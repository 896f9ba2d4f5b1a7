/*
 * Window whose only code-behind work is loading its XAML-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using OxyPlot;
using Microsoft;

namespace Moto_DR_Player
{
    public partial class WindowFake : Window
    {
        /// <summary>
        /// WindowFake 的建構函數，初始化 WindowFake 類別的新執行個體。
        /// </summary>
        public WindowFake()
        {
            InitializeComponent();
        }
    }
}
