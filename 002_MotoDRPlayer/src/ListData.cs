/*
 * Holds one recorder video entry of the player's playlist and works out where its front and rear
 * camera files sit on disk. ListData carries the entry's display text, checkbox state, colour,
 * timing and recording metadata. Its copy constructor duplicates an entry but rebuilds the colour
 * from the recording mode. GetFrontFilePath and GetRearFilePath build a path from a seat prefix,
 * FileName and a mode suffix inside the directory of FullFilePath; if that file is missing, they
 * ask MainWindow to derive it from the other seat's name. RECT and POINT are plain serializable
 * integer structs declared alongside.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Path = System.IO.Path;

namespace Moto_DR_Player
{

    // RECT 構造体
    [Serializable]
    public struct RECT
    {
        /// <summary>
        /// Edge coordinates are stored as given; the constructor does not check that Right is at
        /// least Left or that Bottom is at least Top.
        /// </summary>
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }
    // POINT 構造体
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    /// <summary>
    /// One playlist entry; only the chk property raises PropertyChanged, so a binding to any other
    /// property will not see later changes.
    /// </summary>
    [Serializable]
    public class ListData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName makes the calling property's name the default, so the chk setter raises
        /// the event for "chk" without passing a name; with no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        public void notify([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        #endregion

        public bool is_broken_file=false;


        /// <summary>
        /// Copies the entry value by value; PropertyChanged handlers, OldCheck, IsAllFileTimeLock
        /// and is_broken_file are not carried over, so the copy starts with no subscribers, a null
        /// OldCheck and false for both flags.
        /// </summary>
        public ListData(ListData clone)
        {
            text = clone.text;
            RecIndex = clone.RecIndex;
            Select = clone.Select;
            State = clone.State;
            Error = clone.Error;
            IsChecktBoxVisible = clone.IsChecktBoxVisible;
            IsLockIconVisible = clone.IsLockIconVisible;
            ReadOnly = clone.ReadOnly;
            FileName = clone.FileName;
            full_file_name = clone.full_file_name;
            FullFilePath = clone.FullFilePath;
            // Setting chk goes through the property and calls notify, which has no listeners yet
            // on the new object.
            chk = clone.chk;
            // The colour comes from Select rather than being copied, as FolderAnalyze_Level4 gives
            // it: Always and None give the menu bar brush, Impact gives red, and Manual gives green.
            if (Select == VideoType.Always || Select == VideoType.None)
                ForeCcolor = SystemColors.MenuBarBrush;
            else if (Select == VideoType.Impact)
                ForeCcolor = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            else
                ForeCcolor = new SolidColorBrush(Color.FromRgb(0, 255, 0));
            TimeScale = clone.TimeScale;
            DateTick = clone.DateTick;
            Duration = clone.Duration;
            IndIndex = clone.IndIndex;
            RecordHeight = clone.RecordHeight;
            RecordWidth = clone.RecordWidth;
        }
        public ListData()
        {

        }

        string _text;
        /// <summary>
        /// プレイリスト表示時に表示するファイル名と終了時間
        /// </summary>
        public string text 
        {
            get { return _text; }
            set { _text = value; }
        }


        /// <summary>
        /// Nullable so the checkbox can also hold an indeterminate state; a new entry starts
        /// unchecked.
        /// </summary>
        private bool? _chk = false;
        /// <summary>
        /// プレイリスト表示のチェックボックス
        /// </summary>
        public bool? chk
        {
            get { return _chk; }
            set { _chk = value; notify(); }
        }
        /// <summary>
        /// The setter raises no change notification, so changing the colour after binding does not
        /// refresh the view.
        /// </summary>
        private System.Windows.Media.Brush fcolor;
        /// <summary>
        /// プレイリスト表示時の背景色
        /// </summary>
        public System.Windows.Media.Brush ForeCcolor
        {
            get { return fcolor; }
            set { fcolor = value; }
        }

        double _TimeScale;
        /// <summary>
        /// 再生タイミング調整時のタイムスケール(ビデオ秒表示)
        /// </summary>
        public double TimeScale
        {
            get { return _TimeScale; }
            set { _TimeScale = value; }
        }

        double _Duration;
        /// <summary>
        /// ファイルの撮影時間
        /// </summary>
        public double Duration
        {
            get { return _Duration; }
            set { _Duration = value; }
        }
        /// <summary>
        /// Base name without seat prefix or mode suffix, for example "ABC" with Select Impact gives
        /// the front name "F_ABC_E.MP4"; only the directory part of FullFilePath is combined with
        /// it.
        /// </summary>
        string _FileName;
        /// <summary>
        /// ファイル名と事故の選択状態(N=Normal,E=Event,M=Manual)
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        /// <summary>
        /// フルパス指定
        /// </summary>
        public string full_file_name;

        /// <summary>
        /// フルパスのファイル名
        /// </summary>
        public string FullFilePath { get; set; }
        /// <summary>
        /// Decides which seat files may exist: Booth allows both paths, FrontOnly only the front
        /// one, RearOnly only the rear one, and Rec or any other value neither.
        /// </summary>
        FileState _FState;
        /// <summary>
        /// ファイルの有無状態
        /// </summary>
        public FileState State
        {
            get { return _FState; }
            set { _FState = value; }
        }
        int _RecIndex;
        /// <summary>
        /// リストのインデックス
        /// </summary>
        public int RecIndex
        {
            get { return _RecIndex; }
            set { _RecIndex = value; }
        }

        VideoType _Select;
        /// <summary>
        /// 事故モードの選択状態 常時、衝撃、手動
        /// </summary>
        public VideoType Select
        {
            get { return _Select; }
            set { _Select = value; }
        }
        int _IndIndex;
        /// <summary>
        /// インデックスファイル予備
        /// </summary>
        public int IndIndex
        {
            get { return _IndIndex; }
            set { _IndIndex = value; }
        }

        bool _Error;
        /// <summary>
        /// ファイル読み込みエラー
        /// </summary>
        public bool Error
        {
            get { return _Error; }
            set { _Error = value; }
        }
        long _DateTick;
        /// <summary>
        /// 撮影日時
        /// </summary>
        public long DateTick
        {
            get { return _DateTick; }
            set { _DateTick = value; }
        }

        /// <summary>
        /// 録画画面の幅
        /// </summary>
        long _RecordWidth;
        public long RecordWidth
        {
            get { return _RecordWidth; }
            set { _RecordWidth = value; }
        }
        /// <summary>
        /// 録画画面の高さ
        /// </summary>
        long _RecordHeight;
        public long RecordHeight
        {
            get { return _RecordHeight; }
            set { _RecordHeight = value; }
        }

        /// <summary>
        /// Shared by all instances; the copy constructor builds its own new red and green brushes
        /// rather than reusing these.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush normalBrush = SystemColors.MenuBarBrush;
        public static System.Windows.Media.SolidColorBrush redBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        public static System.Windows.Media.SolidColorBrush greenBrush = new SolidColorBrush(Color.FromRgb(0, 255, 0));



        public override string ToString()
        {
            // Returns an empty string rather than null when no text has been set.
            return _text ?? "";
        }
        public bool IsChecktBoxVisible { get; set; }
        public bool IsLockIconVisible { get; set; }
        public bool ReadOnly { get; set; }

        /// <summary>
        /// ロック状態変更前のチェックボックスの状態をバックアップ
        /// </summary>
        public bool? OldCheck { get; set; }



        /// <summary>
        /// ロック状態
        /// </summary>
        public bool IsAllFileTimeLock { get; set; }



        /// <summary>
        /// 前席のベースパスのファイル名を取得
        /// </summary>
        /// <param name="fullFilename"></param>
        /// <returns></returns>
        public bool GetFrontFilePath(ref string fullFilename)
        {
            // First builds the front name from FileName. If that succeeds but the file is absent
            // and a rear name can also be built, the path becomes MainWindow.FixFrontFromRear of
            // the rear name. Both names can only be built when State is Booth, so FrontOnly
            // entries never take the fallback. When result is false, fullFilename keeps the
            // caller's value.
            bool result = GetFrontFileAccessName(ref fullFilename, Select, State);
            if (result && !File.Exists(fullFilename))
            {
                string rearFileName = "";
                if (GetRearFileAccessName(ref rearFileName, Select, State))
                    fullFilename = MainWindow.FixFrontFromRear(rearFileName); // 後席から前席へ修正
            }
            // True can be returned with fullFilename still pointing at a file that does not exist.
            return result;
        }
        /// <summary>
        /// 後席のベースパスのファイル名を取得
        /// </summary>
        /// <param name="fullFilename"></param>
        /// <returns></returns>
        public bool GetRearFilePath(ref string fullFilename)
        {
            // Mirror of GetFrontFilePath. Only when State is Booth, so that both names can be
            // built, and the rear file is missing, is the path replaced by
            // MainWindow.FixRearFromFront of the front name. True may still come back with a path
            // whose file does not exist.
            bool result = GetRearFileAccessName(ref fullFilename, Select, State);
            if (result && !File.Exists(fullFilename))
            {
                string frontFileName = "";
                if (GetFrontFileAccessName(ref frontFileName, Select, State))
                    fullFilename = MainWindow.FixRearFromFront(frontFileName); // 前席から後席へ修正
            }
            return result;
        }

        /// <summary>
        /// 前席ファイル名（フルパス）を求める
        /// </summary>
        /// <param name="fullFilename"></param>
        /// <param name="select"></param>
        /// <param name="State"></param>
        /// <returns></returns>
        private bool GetFrontFileAccessName(ref string fullFilename, VideoType select, FileState State)
        {
            // Works in two stages: State decides whether a front file can exist, then the Select
            // property picks the suffix _N, _E or _M. Only when both succeed is fullFilename
            // overwritten; otherwise the caller's string is left as it was and false is returned.
            bool access = false;
            string prefix = "";
            switch (State)
            {
                case FileState.Booth:
                case FileState.FrontOnly:
                    prefix = "F_";
                    access = true;
                    break;
                // The R_ prefix set here is never used, since access stays false and no name is
                // built.
                case FileState.RearOnly:
                    prefix = "R_";
                    access = false;
                    break;
                case FileState.Rec:
                default:
                    access = false;
                    break;
            }
            if (access)
            {
                switch (Select)
                {
                    case VideoType.Always:
                        fullFilename = prefix + FileName + "_N.MP4";
                        break;
                    case VideoType.Impact:
                        fullFilename = prefix + FileName + "_E.MP4";
                        break;
                    case VideoType.Manual:
                        fullFilename = prefix + FileName + "_M.MP4";
                        break;
                    // VideoType.None and any other value give false, so an entry with no mode gets
                    // no file path.
                    default:
                        access = false;
                        break;
                }
                if (access)
                {
                    // Joins the built name onto the directory of FullFilePath, so a FullFilePath
                    // in directory "dir" gives "dir\F_ABC_N.MP4". FullFilePath must be set, since
                    // a null directory makes Path.Combine throw ArgumentNullException.
                    fullFilename = Path.Combine(Path.GetDirectoryName(FullFilePath), fullFilename);
                }
            }
            return access;
        }

        /// <summary>
        /// 後席のファイル名（フルパス）を求める
        /// </summary>
        /// <param name="fullFilename"></param>
        /// <param name="select"></param>
        /// <param name="State"></param>
        /// <returns></returns>
        private bool GetRearFileAccessName(ref string fullFilename, VideoType select, FileState State)
        {
            // Same stages as the front version with the seat roles swapped: Booth and RearOnly
            // allow a rear file with prefix R_, while FrontOnly and Rec return false.
            bool access = false;
            string prefix = "";
            switch (State)
            {
                // The F_ prefix set here is never used, since access stays false.
                case FileState.FrontOnly:
                    prefix = "F_";
                    access = false;
                    break;
                case FileState.Booth:
                case FileState.RearOnly:
                    prefix = "R_";
                    access = true;
                    break;
                case FileState.Rec:
                default:
                    access = false;
                    break;
            }
            if (access)
            {
                switch (Select)
                {
                    case VideoType.Always:
                        fullFilename = prefix + FileName + "_N.MP4";
                        break;
                    case VideoType.Impact:
                        fullFilename = prefix + FileName + "_E.MP4";
                        break;
                    case VideoType.Manual:
                        fullFilename = prefix + FileName + "_M.MP4";
                        break;
                    default:
                        access = false;
                        break;
                }
                if (access)
                {
                    // Same directory join as for the front name, so both seats' files are looked
                    // up in the one folder of FullFilePath.
                    fullFilename = Path.Combine(Path.GetDirectoryName(FullFilePath), fullFilename);
                }
            }
            return access;
        }
    }
}
