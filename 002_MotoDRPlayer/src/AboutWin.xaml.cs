/*
 * Window that closes itself as soon as the left mouse button is released anywhere over it. Any
 * exception raised while closing is written through Common.Log instead of propagating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Moto_DR_Player
{
    /// <summary>
    /// Interaction logic for AboutWin.xaml
    /// </summary>
    public partial class AboutWin : Window
    {
        public AboutWin()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The whole window is the dismiss target, not a particular button.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch(Exception ex)
            {
                Common.Log(ex.Message);
            }
        }
    }
}
