using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Moto_DR_Player
{
    /// <summary>
    /// Small helpers shared by the whole player: logging, UI-thread dispatch, icon loading and
    /// frame conversion.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Folder beside the exe that holds the icons, e.g. "Images/15_Pause.png"; the splash
        /// screen reads its GIF from the same folder.
        /// </summary>
        public const string IMAGE_FOLDER = "Images";

        /// <summary>
        /// Writes a time-stamped line to the console and to the debug output.
        /// </summary>
        public static void Log(string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + message;
            Console.WriteLine(line);
            System.Diagnostics.Debug.WriteLine(line);
        }

        /// <summary>
        /// Log for frequent messages (one per map update): written to the debug output only, so
        /// the console keeps the main log readable.
        /// </summary>
        public static void Log2(string message)
        {
            System.Diagnostics.Debug.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }

        /// <summary>
        /// Runs the action on the UI thread. From a worker thread it is queued to the application's
        /// dispatcher and this call returns at once; on the UI thread, or with no application, it
        /// runs inline.
        /// </summary>
        public static void runOnUIThread(Action action)
        {
            Application app = Application.Current;
            if (app == null || app.Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            app.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Loads an icon by file name from the Images folder next to the exe. The image is read
        /// fully at once, so the file is not kept open, and frozen so any thread can use it.
        /// </summary>
        public static BitmapImage GetImg(string name)
        {
            string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, IMAGE_FOLDER, name);
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(path, UriKind.Absolute);
            img.EndInit();
            img.Freeze();
            return img;
        }

        /// <summary>
        /// Top-left corner of element in the coordinates of relativeTo; e.g. a slider placed 40
        /// units inside the play bar gives X 40.
        /// </summary>
        public static Point GetLocationOf2(UIElement element, UIElement relativeTo)
        {
            return element.TranslatePoint(new Point(0, 0), relativeTo);
        }

        /// <summary>
        /// Builds a bitmap from raw rows of pixels, top row first, with no padding between rows
        /// (e.g. Bgra8 pixels with Format32bppArgb, 4 bytes per pixel).
        /// </summary>
        public static System.Drawing.Bitmap ImageFromRawBgraArray(byte[] arr, int width, int height, PixelFormat pixelFormat)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, pixelFormat);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, pixelFormat);
            int rowLength = width * System.Drawing.Image.GetPixelFormatSize(pixelFormat) / 8;
            // Copied row by row because the bitmap's stride may be padded beyond the row length.
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(arr, y * rowLength, data.Scan0 + y * data.Stride, rowLength);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
