/*
 * Checks FolderParser's read-only and folder-lock tests against real temporary files and folders,
 * and checks SingletonClass.Initialization against the shared singleton. isSDFolderLock answers
 * through a callback, so WaitLock turns it into a blocking call with a time limit.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Moto_DR_Player;
using Xunit;

namespace MotoDRPlayer.Tests
{
    /// <summary>
    /// The list tools' parts that run without WPF. ListData.GetFrontFilePath/GetRearFilePath call
    /// MainWindow.FixFrontFromRear/FixRearFromFront, so they cannot be compiled here, and the
    /// delete, back-up and Explorer paths live in the window.
    /// </summary>
    public class ListToolsTests
    {
        static bool WaitLock(string path)
        {
            var result = new TaskCompletionSource<bool>();
            FolderParser.isSDFolderLock(path, isLock => result.SetResult(isLock));
            // Wait returns false after 5000 ms if the callback never ran, so the test fails here
            // instead of blocking on Result.
            Assert.True(result.Task.Wait(5000));
            return result.Task.Result;
        }

        [Fact]
        public void isFileReadOnly_follows_the_read_only_attribute()
        {
            string path = Path.GetTempFileName();
            Assert.False(FolderParser.isFileReadOnly(path));

            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
            Assert.True(FolderParser.isFileReadOnly(path));

            // The bit is cleared before File.Delete, since on Windows deleting a read-only file
            // throws UnauthorizedAccessException.
            File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            Assert.False(FolderParser.isFileReadOnly(path));
            File.Delete(path);
        }

        [Fact]
        public void isSDFolderLock_reports_a_writable_folder_unlocked_and_leaves_no_probe_file()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;

            Assert.False(WaitLock(dir));

            // The callback runs before the probe file is deleted, so the deletion is waited for.
            for (int i = 0; i < 50 && Directory.GetFiles(dir).Length > 0; i++)
                Thread.Sleep(20);
            // The loop above gives up after 50 x 20 ms = 1 second, and Directory.Delete also needs
            // the folder to be empty.
            Assert.Empty(Directory.GetFiles(dir));
            Directory.Delete(dir);
        }

        [Fact]
        public void isSDFolderLock_reports_a_folder_it_cannot_write_as_locked()
        {
            // This folder is never created, so nothing can be written there.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.True(WaitLock(dir));
            // The lock check must not create the folder it probes.
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void Initialization_empties_every_list_of_every_type()
        {
            SingletonClass pS = SingletonClass.GetInstance();
            var lists = new System.Collections.Generic.ICollection<ListData>[]
            {
                pS.Always_Date_VideoFile, pS.Always_Time_Video_Filtered, pS.Always_Time_Video_All,
                pS.Impact_Date_VideoFile, pS.Impact_Time_Video_Filtered, pS.Impact_Time_Video_All,
                pS.Manual_Date_VideoFile, pS.Manual_Time_Video_Filtered, pS.Manual_Time_Video_All,
                pS.Always_Date_Video_List, pS.Always_Time_Video_List, pS.Impact_Date_Video_List,
                pS.Impact_Time_Video_List, pS.Manual_Date_Video_List, pS.Manual_Time_Video_List,
            };
            foreach (var list in lists)
                list.Add(new ListData());
            // The collection itself is kept so the last asserts can tell clearing from replacing.
            var trace = pS.GPSTrace;
            trace.Add(new GPSLOG());

            pS.Initialization();

            foreach (var list in lists)
                Assert.Empty(list);
            // pS.GPSTrace is empty while the kept collection still holds its entry, so
            // Initialization gives GPSTrace a new collection. The fifteen lists, taken before the
            // call, were emptied in place.
            Assert.Empty(pS.GPSTrace);
            Assert.Single(trace);
        }
    }
}
