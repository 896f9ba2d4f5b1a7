/*
 * Shows the image file named by the first argument in a window-filling FENLEVEL_GIFAnimator,
 * starts it once the form is shown, and closes the form when the animator reports completion.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeltaLor.Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // With no arguments, args[0] throws IndexOutOfRangeException before any window opens.
            Form form = new Form { Text = args[0] };
            FENLEVEL_GIFAnimator animator = new FENLEVEL_GIFAnimator { Dock = DockStyle.Fill };
            form.Controls.Add(animator);
            // Raised on the timer's thread, so the form is closed on the UI thread.
            animator.AnimeCompleted += (s, e) =>
            {
                Console.WriteLine("AnimeCompleted");
                form.BeginInvoke(new Action(form.Close));
            };
            form.Shown += (s, e) =>
            {
                animator.InitImage(Image.FromFile(args[0]));
                animator.StartAnimate();
            };
            Application.Run(form);
        }
    }
}
