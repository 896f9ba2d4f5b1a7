using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Moto_DR_Player.ListViewer;

namespace Moto_DR_Player
{
    /// <summary>
    /// The list tools: delete and lock modes, back up, clearing the list and opening Explorer.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The clips of all three types, so a mode covers every day and type the user moves to.
        /// </summary>
        private static IEnumerable<ListData> AllClips()
        {
            SingletonClass pS = SingletonClass.GetInstance();
            return pS.Always_Time_Video_All.Concat(pS.Impact_Time_Video_All).Concat(pS.Manual_Time_Video_All);
        }

        /// <summary>
        /// The clip's front and rear files; a side the clip lacks is left out.
        /// </summary>
        private static List<string> ClipFiles(ListData item)
        {
            List<string> files = new List<string>();
            string front = "", rear = "";
            if (item.GetFrontFilePath(ref front)) files.Add(front);
            if (item.GetRearFilePath(ref rear)) files.Add(rear);
            return files;
        }

        /// <summary>
        /// The lock state is read from the files, when a folder is read and before a mode:
        /// ReadOnly when any of the clip's files is read-only, IsAllFileTimeLock when all are.
        /// </summary>
        private static void ReadLockState(ListData item)
        {
            try
            {
                List<bool> locks = ClipFiles(item).Select(FolderParser.isFileReadOnly).ToList();
                item.ReadOnly = locks.Contains(true);
                item.IsAllFileTimeLock = locks.Count > 0 && !locks.Contains(false);
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message);
            }
        }

        /// <summary>
        /// Shows the check boxes for a mode (a locked clip cannot be deleted, so it gets none in
        /// DeleteMode) or hides them for Normal; in FileLockMode the check box stands for the lock
        /// icon. OK and Cancel take the place of the mode buttons while a mode is on.
        /// </summary>
        private void SetListMode(ScreenState.ListViewMode mode)
        {
            _screenState.ListMode = mode;
            bool on = mode != ScreenState.ListViewMode.Normal;
            foreach (ListData item in AllClips())
            {
                item.IsChecktBoxVisible = mode == ScreenState.ListViewMode.DeleteMode ? !item.ReadOnly : on;
                item.IsLockIconVisible = mode != ScreenState.ListViewMode.FileLockMode && item.ReadOnly;
            }
            btnListOK.Visibility = btnListCancel.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            btnDeleteMode.Visibility = btnLockMode.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
            // Deleting needs a checked clip first (ListCheck_Click); locking may also unlock all.
            btnListOK.IsEnabled = mode != ScreenState.ListViewMode.DeleteMode;
            // Only chk raises PropertyChanged, so the rows are re-rendered for the other flags.
            listVideo.Items.Refresh();
        }

        /// <summary>
        /// Leaves a mode with every clip's check box as it was before the mode.
        /// </summary>
        private void RestoreChecks()
        {
            foreach (ListData item in AllClips())
            {
                item.chk = item.OldCheck;
            }
            SetListMode(ScreenState.ListViewMode.Normal);
        }

        private void DeleteMode_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListData item in AllClips())
            {
                ReadLockState(item);
                item.OldCheck = item.chk;
                item.chk = false;
            }
            SetListMode(ScreenState.ListViewMode.DeleteMode);
        }

        /// <summary>
        /// A write-protected card is reported instead of entering the mode. The check runs on a
        /// worker thread and answers through the callback.
        /// </summary>
        private void LockMode_Click(object sender, RoutedEventArgs e)
        {
            FolderParser.isSDFolderLock(SingletonClass.GetInstance().GetDataFolderPath(), delegate (bool isLock)
            {
                Common.runOnUIThread(delegate ()
                {
                    if (isLock)
                    {
                        MessageBox.Show(this, Properties.Resources.FileLock_WriteProtected, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    foreach (ListData item in AllClips())
                    {
                        ReadLockState(item);
                        item.OldCheck = item.chk;
                        item.chk = item.IsAllFileTimeLock;
                    }
                    SetListMode(ScreenState.ListViewMode.FileLockMode);
                });
            });
        }

        private void ListOK_Click(object sender, RoutedEventArgs e)
        {
            if (_screenState.ListMode == ScreenState.ListViewMode.DeleteMode)
            {
                DeleteCheckedClips();
            }
            else
            {
                LockCheckedClips();
            }
        }

        private void ListCancel_Click(object sender, RoutedEventArgs e)
        {
            RestoreChecks();
        }

        private void ListCheck_Click(object sender, RoutedEventArgs e)
        {
            if (_screenState.ListMode == ScreenState.ListViewMode.DeleteMode)
            {
                btnListOK.IsEnabled = AllClips().Any(c => c.chk == true);
            }
        }

        /// <summary>
        /// After the user confirms, the player lets go of its day and a worker thread deletes the
        /// checked clips' files; closing the progress window stops it after the current clip. The
        /// deleted clips then leave the lists.
        /// </summary>
        private void DeleteCheckedClips()
        {
            List<ListData> items = AllClips().Where(c => c.chk == true).ToList();
            FileDeleteMsgBoxWindow msgBox = new FileDeleteMsgBoxWindow { Owner = this };
            msgBox.SetSelectedCount(items.Count, items.Count(c => c.State == FileState.Booth));
            msgBox.ShowDialog();
            if (msgBox.IsCancel)
            {
                return;
            }
            if (_screenState.AppPlayState != PlayState.START_UP)
            {
                ResetPlayer();
            }

            FileDeleteProgressWindow progress = new FileDeleteProgressWindow { Owner = this };
            progress.FileDelete_ProgressReset();
            List<ListData> deleted = new List<ListData>();
            bool cancel = false;
            Thread thread = new Thread(() =>
            {
                for (int i = 0; i < items.Count && !cancel; i++)
                {
                    try
                    {
                        foreach (string file in ClipFiles(items[i]))
                        {
                            File.Delete(file);
                        }
                        deleted.Add(items[i]);
                    }
                    catch (Exception ex)
                    {
                        Common.Log(ex.Message);
                    }
                    int done = i + 1;
                    Common.runOnUIThread(() =>
                    {
                        cancel = progress.IsCancel;
                        progress.FileDelete_ProgressSet(done * 100.0 / items.Count);
                        progress.FileDelete_ProgressMsgSet(done + " / " + items.Count);
                    });
                }
                Common.runOnUIThread(() =>
                {
                    RemoveClips(deleted);
                    // The day indexes may have moved, so no day stays chosen.
                    typeDay = new int[] { -1, -1, -1 };
                    ShowType();
                    RestoreChecks();
                    progress.FileDelete_ProgressClose();
                    progress.Close();
                });
            });
            thread.Start();
            progress.ShowDialog();
        }

        /// <summary>
        /// Takes every row of the deleted files out of each type's lists: an event or manual clip
        /// also stands in the Normal list. A day left with no clip leaves its type's day list, and
        /// the days and clips after it move up one index.
        /// </summary>
        private void RemoveClips(List<ListData> deleted)
        {
            HashSet<string> files = new HashSet<string>(deleted.SelectMany(ClipFiles), StringComparer.OrdinalIgnoreCase);
            foreach (VideoType type in new[] { VideoType.Always, VideoType.Impact, VideoType.Manual })
            {
                ObservableCollection<ListData> all = ClipList(type, true), filtered = ClipList(type, false), dates = DateList(type);
                List<ListData> rows = all.Where(c => ClipFiles(c).Any(files.Contains)).ToList();
                foreach (ListData item in rows)
                {
                    all.Remove(item);
                    filtered.Remove(item);
                }
                // From the last day down, so the days still to check keep their index.
                foreach (int day in rows.Select(c => c.RecIndex).Distinct().OrderByDescending(d => d).ToList())
                {
                    if (!all.Any(c => c.RecIndex == day))
                    {
                        dates.RemoveAt(day);
                        foreach (ListData later in dates.Concat(all).Where(c => c.RecIndex > day))
                        {
                            later.RecIndex--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In FileLockMode a checked clip's files become read-only and an unchecked clip's files
        /// writable. Only clips whose state changes are touched, on a worker thread; closing the
        /// progress window stops it after the current clip. chk keeps the lock state afterwards.
        /// </summary>
        private void LockCheckedClips()
        {
            List<ListData> items = AllClips().Where(c => c.chk == true ? !c.IsAllFileTimeLock : c.ReadOnly).ToList();
            if (items.Count == 0)
            {
                SetListMode(ScreenState.ListViewMode.Normal);
                return;
            }

            FileLockProgressWindow progress = new FileLockProgressWindow { Owner = this };
            progress.FileLock_ProgressReset();
            bool cancel = false;
            Thread thread = new Thread(() =>
            {
                for (int i = 0; i < items.Count && !cancel; i++)
                {
                    bool lockIt = items[i].chk == true;
                    try
                    {
                        foreach (string file in ClipFiles(items[i]))
                        {
                            FileAttributes attributes = File.GetAttributes(file);
                            File.SetAttributes(file, lockIt ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log(ex.Message);
                    }
                    int done = i + 1;
                    Common.runOnUIThread(() =>
                    {
                        cancel = progress.IsCancel;
                        progress.FileLock_ProgressSet(done * 100.0 / items.Count);
                        progress.FileLock_ProgressMsgSet(done + " / " + items.Count);
                    });
                }
                Common.runOnUIThread(() =>
                {
                    // chk follows the files, so a clip left unchanged by an error or a cancel, and
                    // the other row of the same files, show their real state.
                    foreach (ListData item in AllClips())
                    {
                        ReadLockState(item);
                        item.chk = item.IsAllFileTimeLock;
                    }
                    SetListMode(ScreenState.ListViewMode.Normal);
                    progress.FileLock_ProgressClose();
                    progress.Close();
                });
            });
            thread.Start();
            progress.ShowDialog();
        }

        /// <summary>
        /// Stops the player and drops its day, so no clip stays in use; the slider goes back to
        /// empty and the window to its start-up state.
        /// </summary>
        private void ResetPlayer()
        {
            _controller.Stop();
            _controller.cleanUP();
            mediaMain._mediaElement.Source = null;
            mediaSub._mediaElement.Source = null;
            slider.TotalItem = 0;
            slider.TemporaryDisable(true);
            txtTime.Text = "00:00:00 / 00:00:00";
            _screenState.AppPlayState = PlayState.START_UP;
        }

        /// <summary>
        /// listDay and listVideo show the singleton's collections, so clearing those empties them.
        /// </summary>
        private void ClearList_Click(object sender, RoutedEventArgs e)
        {
            ClearFileListConfirmWindow confirm = new ClearFileListConfirmWindow { Owner = this };
            confirm.ShowDialog();
            if (confirm.IsCancel)
            {
                return;
            }
            ResetPlayer();
            SingletonClass.GetInstance().Initialization();
        }

        /// <summary>
        /// Opens the selected clip's folder with its front file selected, or its rear file when
        /// the clip has no front.
        /// </summary>
        private void OpenInExplorer_Click(object sender, RoutedEventArgs e)
        {
            ListData item = listVideo.SelectedItem as ListData;
            if (item == null)
            {
                return;
            }
            string path = ClipFiles(item).FirstOrDefault();
            if (path != null)
            {
                Win32Explorer.OpenFolderAndSelectItem(Path.GetDirectoryName(path), Path.GetFileName(path));
            }
        }

        /// <summary>
        /// Copies the files of the clips selected in the clip list to a folder the user picks, on
        /// a worker thread. A cancel from the progress window stops it after the current file.
        /// </summary>
        private void MnBackUp_Click(object sender, RoutedEventArgs e)
        {
            List<string> files = listVideo.SelectedItems.Cast<ListData>().SelectMany(ClipFiles).ToList();
            if (files.Count == 0)
            {
                return;
            }
            Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog();
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            string folder = dialog.FolderName;

            FileCopyProgressWindow progress = new FileCopyProgressWindow { Owner = this };
            progress.FileCopy_ProgressReset();
            bool cancel = false;
            progress.OnCancel += delegate { cancel = true; };
            Thread thread = new Thread(() =>
            {
                for (int i = 0; i < files.Count && !cancel; i++)
                {
                    try
                    {
                        File.Copy(files[i], Path.Combine(folder, Path.GetFileName(files[i])), true);
                    }
                    catch (Exception ex)
                    {
                        Common.Log(ex.Message);
                    }
                    int done = i + 1;
                    Common.runOnUIThread(() =>
                    {
                        progress.FileCopy_ProgressSet(done * 100.0 / files.Count);
                        progress.FileCopy_ProgressMsgSet(done + " / " + files.Count);
                    });
                }
                Common.runOnUIThread(() =>
                {
                    progress.FileCopy_ProgressClose();
                    progress.Close();
                });
            });
            thread.Start();
            progress.ShowDialog();
        }
    }
}
