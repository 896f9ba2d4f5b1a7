/*
 * Opens an Explorer window on a folder with one file selected, through COM and shell functions
 * called by P/Invoke. OpenFolderAndSelectItem starts COM on the calling thread and turns the
 * folder and the file path into shell item ID lists. It asks the shell to open the folder and
 * select the file, then frees the lists and ends COM. Each exit path calls CoUninitialize once.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using Window = System.Windows.Window;

namespace Moto_DR_Player.ListViewer
{
    internal class Win32Explorer
    {
        /// <summary>
        /// Flag for CoInitializeEx that puts the calling thread in a single-threaded apartment.
        /// </summary>
        private const int COINIT_APARTMENTTHREADED = 0x2;


        [DllImport("ole32.dll")]
        private static extern int CoInitializeEx(IntPtr reserved, int flags);
        [DllImport("ole32.dll")]
        private static extern int CoUninitialize();

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SHOpenFolderAndSelectItems(
            IntPtr pidlFolder,
            uint cidl,
            [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
            uint dwFlags);

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SHParseDisplayName(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            IntPtr bindingContext,
            [Out()] out IntPtr pidl,
            uint sfgaoIn,
            [Out()] out uint psfgaoOut);

        public static void OpenFolderAndSelectItem(string folderPath, string file)
        {
            CoInitializeEx(IntPtr.Zero, COINIT_APARTMENTTHREADED);

            IntPtr nativeFolder;
            uint psfgaoOut;
            SHParseDisplayName(folderPath, IntPtr.Zero, out nativeFolder, 0, out psfgaoOut);

            // If the folder cannot be parsed, there is nothing to open, so COM is released and the
            // call ends.
            if (nativeFolder == IntPtr.Zero)
            {
                CoUninitialize();
                return;
            }
            IntPtr nativeFile;

            // The file is parsed as a full path joined to the folder; if it cannot be parsed,
            // nativeFile comes back zero.
            SHParseDisplayName(System.IO.Path.Combine(folderPath, file), IntPtr.Zero, out nativeFile, 0, out psfgaoOut);
            IntPtr[] fileArray;

            if (nativeFile == IntPtr.Zero)
            {
                // Open the folder without the file selected if we can't find the file
                fileArray = new IntPtr[0];
            }
            else
            {
                fileArray = new IntPtr[] { nativeFile };
            }

            // An empty array opens the folder with nothing selected.
            SHOpenFolderAndSelectItems(nativeFolder, (uint)fileArray.Length, fileArray, 0);

            // The shell allocates these lists with the COM task allocator, so FreeCoTaskMem
            // releases them; the file list is freed only when it was parsed.
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(nativeFolder);
            if (nativeFile != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(nativeFile);
            }
            CoUninitialize();
        }

    }
}
