/*
 * Scans a dashcam card's Normal, Event and Manual subfolders for front ("F…") and rear ("R…") MP4
 * clips and keeps one FileParseInfo record per clip. ParseFolder drives the pass: GrabAllMP4Files
 * builds the list, and then each record gets its folder kind from the file name's last letter and
 * is checked for a broken header through cli. Afterwards the getData overloads, getBrokenFiles and
 * getWrongFolder filter that list. setVideoInfo copies header values into a ListData by exact
 * path, so ParseFolder must run before any lookup. A separate static check probes whether the card
 * can be written to by creating and deleting a temporary file on a background task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage;

namespace Moto_DR_Player
{
    public class FolderParser
    {
        /// <summary>
        /// Subfolder names under baseFolder; GrabAllMP4Files scans only these three, in this order.
        /// </summary>
        public const string NORMAL_FOLDER_NAME = "Normal";
        public const string EVENT_FOLDER_NAME = "Event";
        public const string MANUAL_FOLDER_NAME = "Manual";

        /// <summary>
        /// Must be set before ParseFolder, because every scanned path is built from it.
        /// </summary>
        public string baseFolder;
        /// <summary>
        /// Header reader used by determineBrokenFile; must be assigned before ParseFolder.
        /// </summary>
        public GPS_Look_ahead_Class cli;
        /// <summary>
        /// Master list in scan order that all the filter methods read; it stays null until
        /// ParseFolder runs.
        /// </summary>
        private List<FileParseInfo> file_paths;
        /// <summary>
        /// Path-keyed index filled by ParseFolder; keys carry the upper-cased extension set in
        /// GrabAllMP4Files, so a lookup must use that exact spelling.
        /// </summary>
        private Dictionary<string, FileParseInfo> file_dictionary;

        public enum FolderKind
        {
            NormalFolder,
            EventFolder,
            ManualFolder
        }

        /// <summary>
        /// One clip's record: the header fields filled through Mvhdr_get, lazily loaded StorageFile
        /// data, and the folder the clip was found in next to the folder its name implies.
        /// </summary>
        public class FileParseInfo : IComparable
        {
            //element
            public UInt32 creation_time;
            public UInt32 modification_time;
            public UInt32 timescale;
            public UInt32 durationX;
            public Int64 recWidth, recHeight;
            public StorageFile storage { get; set; }
            public Windows.Storage.FileProperties.VideoProperties properties { get; set; }

            //Properties
            public string path { get; set; }
            public string file_name { get { return Path.GetFileName(path); }}
            /// <summary>
            /// Parent folder name plus file name, e.g. "Event\F0001E.MP4".
            /// </summary>
            public string file_with_folder { get { return Path.Combine(Path.GetFileName(Path.GetDirectoryName(path)), file_name); } }
            public bool isBroken { get; set; }
            public bool isFront { get; set; }
            public FolderKind real_FolderKind { get; set; }
            /// <summary>
            /// Stays at the folder the file was found in, while real_FolderKind is replaced from
            /// the name suffix; getWrongFolder reports records where the two differ.
            /// </summary>
            public FolderKind guess_FolderKind { get; set; }

            /// <summary>
            /// Orders records by path so the broken and wrong-folder lists come out sorted; the
            /// argument is assumed to be a FileParseInfo.
            /// </summary>
            public int CompareTo(object obj)
            {
                var b = obj as FileParseInfo;

                return this.path.CompareTo(b.path);
            }

            /// <summary>
            /// 'N' and any other letter fall through to NormalFolder.
            /// </summary>
            static FolderKind folderKindFromChar(char ch) 
            {
                switch (ch) {
                case 'E':
                    return FolderKind.EventFolder;
                case 'M':
                    return FolderKind.ManualFolder;
                default:
                    return FolderKind.NormalFolder;
                }
            }
            /// <summary>
            /// Reads the last character of the name without extension, e.g. "F0001M.MP4" gives 'M'
            /// and so ManualFolder. An empty name leaves the kind unchanged.
            /// </summary>
            public void determineFolderKind()
            {
                string filenameWithoutExt = Path.GetFileNameWithoutExtension(file_name);
                if (filenameWithoutExt.Length == 0)
                    return;
                string lastChar = filenameWithoutExt.Substring(filenameWithoutExt.Length - 1);
                if (lastChar.Length == 0)
                    return;

                this.real_FolderKind = folderKindFromChar(lastChar[0]);
                
            }

            /// <summary>
            /// A record already marked broken is not re-read. Otherwise the header values are read
            /// in place, and a zero width, height or duration marks the clip broken.
            /// </summary>
            public void determineBrokenFile(GPS_Look_ahead_Class cli)
            {
                if (this.isBroken)
                    return;
                cli.Mvhdr_get(this.path, ref this.creation_time, ref this.modification_time, ref this.timescale, ref this.durationX, ref this.recWidth, ref this.recHeight);
                
                if (this.recWidth == 0 || this.recHeight == 0 || this.durationX == 0) {
                    this.isBroken = true;
                }

            }
        }

        /// <summary>
        /// Drops the loaded StorageFile and video properties and empties the path index, while
        /// file_paths keeps its records; getData(path) and setVideoInfo find nothing until
        /// ParseFolder runs again.
        /// </summary>
        public void cleanFile()
        {
            foreach (var info in this.file_dictionary.Values)
            {
                info.storage = null;
                info.properties = null;
            }
            this.file_dictionary.Clear();
        }

        /// <summary>
        /// Rebuilds the list and index from disk. The front count is taken before the loop so
        /// progress can be scaled: the bar fills to at most 43, e.g. 5 of 10 front files gives
        /// 21.5. Rear files are processed too but do not move the bar.
        /// </summary>
        public void ParseFolder(FileReadProgressWindow progress)
        {
            this.file_paths = GrabAllMP4Files();
            this.file_dictionary = new Dictionary<string, FileParseInfo>();
            int totalFront = getData(true).Count;
            int curFront = 0;
            double curSize = 0;

            foreach (var info in file_paths)
            {
                info.determineFolderKind();
                info.determineBrokenFile(this.cli);
                // Indexer assignment, so a repeated path overwrites the earlier record instead of
                // throwing.
                this.file_dictionary[info.path] = info;
                info.storage = null;
                

                curSize++;
                
                
                if (info.isFront) {
                    curFront++;
                    Common.runOnUIThread(delegate ()
                        {
                            progress.FileRead_ProgressSet(Math.Min(curFront * 1.0 / (totalFront) * 43.0, 43.0));
                            progress.FileRead_ProgressMsgSet(string.Format(Moto_DR_Player.Properties.Resources.FileStructure, curFront, totalFront));
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Returns null for a path not indexed by the last ParseFolder.
        /// </summary>
        public FileParseInfo getData(string path) {
            if (this.file_dictionary.ContainsKey(path))
                return this.file_dictionary[path];
            return null;
        }

        /// <summary>
        /// Swaps the first character of the file name for 'R' to reach the rear clip, e.g.
        /// "F0001N.MP4" becomes "R0001N.MP4". An empty file name makes Substring throw.
        /// Path.Combine roots a relative directory under baseFolder.
        /// </summary>
        internal async Task setVideoInfo_TryRear(ListData ls)
        {
            string filePath = ls.FullFilePath;
            string tryfilename = Path.GetFileName(filePath);
            tryfilename = "R" + tryfilename.Substring(1);
            string tryPath = Path.Combine(baseFolder, Path.GetDirectoryName(filePath), tryfilename);
            
            await setVideoInfo(ls, tryPath);
        }

        /// <summary>
        /// Does nothing for unindexed paths. Width, height, duration and timescale come from the
        /// header values read during parsing, not from the StorageFile properties, and are copied
        /// even when loading fails.
        /// </summary>
        public async Task setVideoInfo(ListData ls, string filePath)
        {
            if (this.file_dictionary.ContainsKey(filePath)) {
                var info = this.file_dictionary[filePath];
                // The StorageFile and its video properties load only once per record; a failure to
                // load marks the clip broken without rethrowing.
                if (info.storage == null) {
                    try
                    {
                        Console.WriteLine("GetFileFromPathAsync");
                        info.storage = await Windows.Storage.StorageFile.GetFileFromPathAsync(info.path);
                        Console.WriteLine("GetVideoPropertiesAsync");
                        info.properties = await info.storage.Properties.GetVideoPropertiesAsync(); 
                    }
                    catch (Exception e) {
                        info.isBroken = true;
                    }

                }
                Console.WriteLine("Get Done");
                ls.RecordWidth = info.recWidth;
                ls.RecordHeight = info.recHeight;                
                ls.Duration = info.durationX;
                ls.TimeScale = info.timescale;
                info = null; 
            }
        }

        /// <summary>
        /// Tests only the ReadOnly attribute bit; File.GetAttributes throws if the path does not
        /// exist.
        /// </summary>
        public static bool isFileReadOnly(string filePath) 
        {
            var attributes = File.GetAttributes(filePath);

            return (attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly;
        }

        /// <summary>
        /// Paths of all front (true) or all rear (false) clips, in scan order.
        /// </summary>
        public List<string> getData(bool ofFront)
        {
            var ret = new List<string>();
            foreach(var data in file_paths)
            {
                if (data.isFront == ofFront)
                    ret.Add(data.path);
            }
            return ret;
        }
        /// <summary>
        /// Matches the name-derived kind, not the folder the file sits in.
        /// </summary>
        public List<string> getData(FolderKind folderKind, bool isFrontFile)
        {
            var ret = new List<string>();
            foreach (var data in file_paths)
            {
                if (data.real_FolderKind == folderKind && data.isFront == isFrontFile)
                    ret.Add(data.path);
            }
            return ret;
        }

        /// <summary>
        /// Broken is set by a zero header field or a failed StorageFile load; the result is sorted
        /// by path.
        /// </summary>
        public List<FileParseInfo> getBrokenFiles()
        {
            var ret = new List<FileParseInfo>();
            foreach (var data in file_paths)
            {
                if (data.isBroken)
                    ret.Add(data);
            }
            ret.Sort();
            return ret;
        }

        public List<FileParseInfo> getWrongFolder()
        {
            var ret = new List<FileParseInfo>();
            foreach (var data in file_paths)
            {
                if (data.guess_FolderKind != data.real_FolderKind)
                    ret.Add(data);
            }
            ret.Sort();
            return ret;
        }






        /// <summary>
        /// Removes the record only from the list that the filter methods read; the path index still
        /// holds it.
        /// </summary>
        public void RemoveItem(FileParseInfo item)
        {
            this.file_paths.Remove(item);
        }


        /// <summary>
        /// Each existing subfolder is searched non-recursively, front pattern first, then rear;
        /// missing subfolders are skipped.
        /// </summary>
        private List<FileParseInfo> GrabAllMP4Files()
        {

            var fileFind = "F*.mp4";
            var fileFindRear = "R*.mp4";

            var normalFolder = Path.Combine(this.baseFolder, NORMAL_FOLDER_NAME);
            var eventFolder = Path.Combine(this.baseFolder, EVENT_FOLDER_NAME);
            var manualFolder = Path.Combine(this.baseFolder, MANUAL_FOLDER_NAME);
            string[] folders = { normalFolder, eventFolder, manualFolder };
            var ret = new List<FileParseInfo>();
            
            foreach (var folder in folders)
            {
                if (!Directory.Exists(folder))
                    continue;
                // The folder string is compared against the three built paths to pick the kind the
                // file was found in.
                FolderKind folderKind = (folder == normalFolder) ? FolderKind.NormalFolder : ((folder == eventFolder)? FolderKind.EventFolder : FolderKind.ManualFolder );
                var file_paths = Directory.GetFiles(folder, fileFind, SearchOption.TopDirectoryOnly);
                foreach (var file in file_paths)
                {
                    var file_name = Path.GetFileNameWithoutExtension(file);
                    var extension = Path.GetExtension(file);
                    // A name of one character or fewer gets a space here, so it fails the suffix
                    // check below.
                    var lastChar = (file_name.Length > 1) ? file_name[file_name.Length - 1] : ' ';
                    // The ordinal-prefix test is case-sensitive, so a lower-case "f…" name matched
                    // by the pattern is skipped.
                    if (file_name.StartsWith("F")) {
                        // Only names ending in E, M or N are kept; anything else is ignored.
                        if (lastChar != 'E' && lastChar != 'M' && lastChar != 'N')
                            continue;

                        FileParseInfo info = new FileParseInfo();
                        // Rebuilds the path with the extension upper-cased, so a file found as
                        // ".mp4" is stored and indexed under ".MP4".
                        info.path = Path.Combine(Path.GetDirectoryName(file), file_name + extension.ToUpper());
                        info.isBroken = false;
                        info.isFront = true;
                        info.real_FolderKind = folderKind;
                        info.guess_FolderKind = folderKind;
                        ret.Add(info);

                    }
                }
                file_paths = Directory.GetFiles(folder, fileFindRear, SearchOption.TopDirectoryOnly);
                foreach (var file in file_paths)
                {
                    var file_name = Path.GetFileNameWithoutExtension(file);
                    var extension = Path.GetExtension(file);
                    var lastChar = (file_name.Length > 1) ? file_name[file_name.Length - 1] : ' ';
                    if (file_name.StartsWith("R"))
                    {
                        if (lastChar != 'E' && lastChar != 'M' && lastChar != 'N')
                            continue;

                        FileParseInfo info = new FileParseInfo();
                        info.path = Path.Combine(Path.GetDirectoryName(file), file_name + extension.ToUpper());
                        info.isBroken = false;
                        info.isFront = false;
                        info.real_FolderKind = folderKind;
                        info.guess_FolderKind = folderKind;
                        ret.Add(info);

                    }
                }



            }

            return ret;
        }

        /// <summary>
        /// Receives true when the card could not be written to.
        /// </summary>
        public delegate void FolderLockCallback(bool isLock);
        /// <summary>
        /// Probes writability by creating an empty, uniquely named file in sdPath and deleting it
        /// in the finally block. Any failure to create it reports locked through the later invoke.
        /// </summary>
        private static void CheckSDLock(string sdPath, FolderLockCallback callback)
        {
            Console.WriteLine("Background thread started.");

            // 1. Create a unique file name
            string uniqueFileName = Path.GetRandomFileName();
            Console.WriteLine("Unique file name: " + uniqueFileName);


            // Generate a unique file name using date and time
            string currentDateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            string fileName = $"{currentDateTime}_{uniqueFileName}.txt";

            // Combine the file name with the path
            string filePath = Path.Combine(sdPath, fileName);

            // Check if the file already exists and rename if necessary
            int suffix = 0;
            // Appends "_0", "_1" and so on until the name is unused; the suffix is taken from the
            // counter before it is incremented.
            while (File.Exists(filePath)) {
                fileName = $"{currentDateTime}_{uniqueFileName}_{suffix}.txt";
                filePath = Path.Combine(sdPath, fileName);
                suffix++;
            }
            // 2. Attempt to create the file with exclusive access
            bool created = false;
            try
            {
                using (var file = File.Create(filePath))
                {
                }
                created = true;
                Console.WriteLine("Background thread finished.");
                // The callback is invoked before the finally block runs, so the probe file may
                // still be on disk while the callback runs. Any failure to create it, whether from
                // write protection, a missing path or an access error, falls through to report
                // "locked"; an exception from the callback itself is not such a failure.
                callback.Invoke(false); // Unlocked
                return;
            }
            catch (Exception ex) when (!created)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
            }
            finally
            {
                // A failed delete is ignored so it cannot change the result already chosen.
                try
                {
                    if (File.Exists(filePath)) {
                        File.Delete(filePath);
                    }
                }
                catch (Exception)
                {

                }
            }

            Console.WriteLine("Background thread finished.");
            callback.Invoke(true); // locked

        }

        /// <summary>
        /// The check runs on a thread-pool task, so the callback fires on that background thread,
        /// not the caller's; UI work inside it must be marshalled back.
        /// </summary>
        public static void isSDFolderLock(string sdPath, FolderLockCallback callback)
        {
            Task.Run(delegate () {
                CheckSDLock(sdPath, callback);
            });
        }

    }
}
