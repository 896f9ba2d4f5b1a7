/*
 * Builds the shared video lists from the files a FolderParser reports for the normal, event and
 * manual folders, in stages that pass data through this object's fields and so must run in order.
 * FolderAnalyze_Level1 gathers raw front and rear paths. FolderAnalyze_Level_1_2 keeps the names
 * that pass the fixed name pattern and collects their sorted, deduplicated recording keys.
 * FolderAnalyze_Level2 pairs front and rear files into SecondList entries, and Level3 copies event
 * entries that share a normal key into Normal and sets key indexes. Level4 turns everything into
 * ListData in the SingletonClass lists, and Level6 drops broken files and renumbers the date
 * entries. Long loops call DoEvents so the WPF dispatcher keeps running during the analysis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Media;



namespace Moto_DR_Player
{
    class FolderSelectClass
    {
        #region FolderAnalyze

        public enum LoadLevel1_Mode
        {
            LoadAllFileInFolder,
            LoadBySurfix,
            LoadBySurfixAll
        }
        /// <summary>
        /// Wraps one file path with its file name and orders by full path, so sorting a list of
        /// PathItems keeps files of one directory together, ordered by name.
        /// </summary>
        public class PathItem : IComparable
        {
            public string FullUrl { get; set; }
            public string FileName { get; set; }
            public bool IsBroken { get; set; }

            public PathItem(string full)
            {
                this.FullUrl = full;
                this.FileName = Path.GetFileName(FullUrl);
            }

            /// <summary>
            /// Removes one trailing uppercase 'R', which FolderAnalyze2 appends to mark rear files;
            /// 'x.mp4R' becomes 'x.mp4', while null or strings without that ending come back as
            /// given.
            /// </summary>
            public static string FullUrlWithoutR(string str)
            {
                if (str != null && str.EndsWith("R"))
                    return str.Substring(0, str.Length - 1);
                else
                    return str;
            }

            /// <summary>
            /// Rebuilds the rear-file path from an 'F'-prefixed marker by changing the first letter
            /// of the file name to 'R' in the same directory; '/d/F_x.mp4R' gives '/d/R_x.mp4R'.
            /// Names not starting with uppercase 'F' return FullUrl unchanged.
            /// </summary>
            public static string FullUrlWithRPrefix(PathItem item)
            {
                if (item.FullUrl != null && item.FileName.StartsWith("F"))
                {
                    return Path.Combine(Path.GetDirectoryName(item.FullUrl), "R" + item.FileName.Substring(1));
                }
                else
                    return item.FullUrl;
            }

            /// <summary>
            /// Uses the culture-sensitive string.CompareTo on FullUrl; a path that is a prefix of a
            /// longer one sorts first, so 'F_x.mp4' lands right before 'F_x.mp4R'. Passing anything
            /// other than a PathItem leaves item null and the comparison throws.
            /// </summary>
            public int CompareTo(object obj)
            {
                PathItem item = obj as PathItem;
                return FullUrl.CompareTo(item.FullUrl);
            }

            /// <summary>
            /// Returns the last directory name in the path, for example 'b' for '/a/b/F_x.mp4'.
            /// </summary>
            public string GetFolderName()
            {
                return Path.GetFileName(Path.GetDirectoryName(FullUrl));
            }

            /// <summary>
            /// Case-sensitive test, so a lowercase 'f_' name, which FileNameCheck accepts, is not
            /// reported as front.
            /// </summary>
            public bool IsFrontFile()
            {
                return FileName.StartsWith("F_");
            }
        } 
        /// <summary>
        /// Raw paths from FolderAnalyze_Level1, one list per folder kind and side, before any name
        /// check; FolderAnalyze_Level_1_2 filters them and FolderAnalyze_Level1_GetPair searches
        /// them.
        /// </summary>
        public List<string> A_NormalF; // 일반 동영상 Front file FullPath List
        public List<string> A_NormalR; // 일반 동영상 Rear file FullPath List
        public List<string> A_ImpactF; // EVENT 동영상 Front file FullPath List
        public List<string> A_ImpactR; // EVENT 동영상 Rear file FullPath List
        public List<string> A_ManualF; // 수동 이벤트 동영상 Front file FullPath List
        public List<string> A_ManualR; // 수동 이벤트 동영상 Rear file FullPath List
        /// <summary>
        /// Created empty by FolderAnalyze_Level1 and filled by FolderAnalyze_Level_1_2 with the
        /// paths that pass FileNameCheck; FolderAnalyze2 later appends rear markers to the front
        /// lists, so after Level2 the F lists hold both kinds.
        /// </summary>
        public List<PathItem> NormalF_FullFilePath;// 일반 동영상 Front file FullPath List
        public List<PathItem> NormalR_FullFilePath;// 일반 동영상 Rear file FullPath List
        public List<PathItem> ImpactF_FullFilePath;// EVENT 동영상 Front file FullPath List
        public List<PathItem> ImpactR_FullFilePath;// EVENT 동영상 Rear file FullPath List
        public List<PathItem> ManualF_FullFilePath;// 수동 이벤트 동영상 Front file FullPath List
        public List<PathItem> ManualR_FullFilePath; // 수동 이벤트 동영상 Rear file FullPath List
        /// <summary>
        /// Each key is the 14 digits after the 'F_' or 'R_' prefix; the lists are sorted and
        /// deduplicated, and every RecIndex set in Level3 is a position in one of them, so
        /// reordering them afterwards would make those indexes point at other keys.
        /// </summary>
        public List<string> NormalRec; // 일반동영상 파일명 List(중복제거 된 파일명으로 충돌이벤트 및 수동이벤트 파일명과 일치 여부를 판단
        public List<string> ImpactRec; // 충돌이벤트 파일명 List(일반 파일명과 일치 여부 판단)
        public List<string> ManualRec; // 수동이벤트 파일명  List (일반 파일명과 일치 여부 판단)
        /// <summary>
        /// Created by the constructor and only appended to afterwards: FolderAnalyze2 adds the
        /// paired entries, and Level3 adds copies of event entries to Normal.
        /// </summary>
        public List<SecondList> Normal; // 일반 파일 분석 List (확장자와 상관없이 Front and Rear 존재 유무 포함)
        public List<SecondList> Impact; // 충돌 이벤트 파일 분석 List (확장자와 상관없이 Front and Rear 존재 유무 포함)
        public List<SecondList> Manual; // 수동 이벤트 파일 분석 List (확장자와 상관없이 Front and Rear 존재 유무 포함)
        public string FolderPath; // 재생 폴더
        /// <summary>
        /// Incremented by every DoEvents call and reset at the start of Level2, Level3 and Level4;
        /// DoEvents yields to the dispatcher on each multiple of five.
        /// </summary>
        public int TotalLoopCount; // 폴더 기능을 수행하는 동안 loop 의 총 카운트
        /// <summary>
        /// Counts valid files in FolderAnalyze_Level_1_2, then is reset by Level2 and recounted as
        /// one per SecondList entry produced there.
        /// </summary>
        public int TotalFileCount; // 파일의  총개수

        public FolderSelectClass()
        {
            ManualRec = new List<string>();
            NormalRec = new List<string>();
            ImpactRec = new List<string>();
            Normal = new List<SecondList>();
            Impact = new List<SecondList>();
            Manual = new List<SecondList>();
            NormalRec.Clear();
            ImpactRec.Clear();
            ManualRec.Clear();
            Normal.Clear();
            Impact.Clear();
            Manual.Clear();

            // SingletonClass 의  전역리스트 초기화
            SingletonClass pS = SingletonClass.GetInstance();
            // Constructing an analyzer empties every shared video list in the singleton,
            // discarding a previous folder's results before the new analysis fills them; GPSTrace
            // and the data folder path are left as they are.
            pS.Always_Date_VideoFile.Clear();
            pS.Always_Time_Video_Filtered.Clear();
            pS.Always_Time_Video_All.Clear();
            pS.Impact_Date_VideoFile.Clear();
            pS.Impact_Time_Video_Filtered.Clear();
            pS.Impact_Time_Video_All.Clear();
            pS.Manual_Date_VideoFile.Clear();
            pS.Manual_Time_Video_Filtered.Clear();
            pS.Manual_Time_Video_All.Clear();
            pS.Always_Date_Video_List.Clear();
            pS.Always_Time_Video_List.Clear();
            pS.Impact_Date_Video_List.Clear();
            pS.Impact_Time_Video_List.Clear();
            pS.Manual_Date_Video_List.Clear();
            pS.Manual_Time_Video_List.Clear();
            TotalFileCount = 0;
        }

        #region 1
        /// <summary>
        /// 재생 폴더 분석 첫 단계로
        /// 폴더별 ( A_NormalF , A_NormalR , A_ImpactF , A_ImpactR , A_ManualF , A_ManualR ) 파일명 리스트 확보
        /// </summary>
        /// <returns></returns>
        public bool FolderAnalyze_Level1(FolderParser parser)
        {
            #region New logic
            // New lists on each call, so rerunning Level1 drops whatever an earlier Level_1_2 pass
            // added; Level_1_2 adds to these lists and fails on null if Level1 has not run.
            NormalF_FullFilePath = new List<PathItem>();
            NormalR_FullFilePath = new List<PathItem>();
            ImpactF_FullFilePath = new List<PathItem>();
            ImpactR_FullFilePath = new List<PathItem>();
            ManualF_FullFilePath = new List<PathItem>();
            ManualR_FullFilePath = new List<PathItem>();

            // Each call asks the parser for one folder kind and one side; the returned lists are
            // stored as they are and may hold names that later fail FileNameCheck.
            A_NormalF = parser.getData(FolderParser.FolderKind.NormalFolder, isFrontFile: true);
            A_NormalR = parser.getData(FolderParser.FolderKind.NormalFolder, isFrontFile: false);
            A_ImpactF = parser.getData(FolderParser.FolderKind.EventFolder, isFrontFile: true);
            A_ImpactR = parser.getData(FolderParser.FolderKind.EventFolder, isFrontFile: false);
            A_ManualF = parser.getData(FolderParser.FolderKind.ManualFolder, isFrontFile: true);
            A_ManualR = parser.getData(FolderParser.FolderKind.ManualFolder, isFrontFile: false);
            #endregion



            // Returns false only when all six lists are empty, before any name validation, so a
            // folder holding only badly named files still returns true.
            int nNormalF_Count = A_NormalF.Count;
            int nNormalR_Count = A_NormalR.Count;
            int nImpactF_Count = A_ImpactF.Count;
            int nImpactR_Count = A_ImpactR.Count;
            int nManualF_Count = A_ManualF.Count;
            int nManualR_Count = A_ManualR.Count;
            int AllFile_Count = nNormalF_Count + nNormalR_Count + nImpactF_Count +nImpactR_Count + nManualF_Count + nManualR_Count;
            if (AllFile_Count <= 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Removes adjacent equal strings in place, so the list must already be sorted:
        /// ['a','a','b','b'] becomes ['a','b']. The index advances only when neighbours differ,
        /// letting runs of any length collapse; an empty or one-item list is left unchanged.
        /// </summary>
        private void RecDupRemove(List<string> Rec)
        {
            int i = 0;
            while (i < Rec.Count)
            {
                DoEvents();

                if (i == Rec.Count - 1)
                    break;
                if (Rec[i] == Rec[i+1])
                    Rec.RemoveAt(i + 1);
                else
                    i++;
            }
        }
        #endregion 1
        /// <summary>
        /// FolderAnalyze_Level1 첫단계에서 구현한 각 폴더의 파일명 List 를 입력 인자로 받아
        /// NormalRec 리스트 (중복 제거된 Front 파일명 List) 및
        /// ImpactRec 리스트 (충돌 이벤트 Front 파일명  List) 및
        /// ManualRec 리스트 (수동 이벤트 Front 파일명  List),
        ///  각각 구현하는 단계
        /// FolderAnalyze_Level1() 에서  구현한 6개의 파일명 List 에서 파일명 유효성 검사 조건을 통과하여
        /// 중복 제거된 NormalRec 리스트 구현(ImpactRec 리스트, ManualRec 리스트도 동일)
        /// ref string RecDate (NormalRec 리스트, ImpactRec 리스트, ManualRec 리스트의 개별 항목 값
        /// string FileName (FolderAnalyze_Level1() 에서 구현한 개별 파일명)
        /// </summary>
        /// <param name="RecDate"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private bool FileNameCheck(ref string RecDate, string FileName)
        {
            bool Res = false;
            // Accepts only names laid out as an 'F_' or 'R_' prefix in either case, 14 digits,
            // '_', 14 digits, '_', one free character, '.', and a three-character extension, 37
            // characters in all; 'F_20150101120000_20150101120530_N.mp4' passes and sets RecDate
            // to '20150101120000'.
            string Fn = Path.GetFileName(FileName);
            if (Fn.Length != 37)
                return Res;

            string Fsub = Fn.Substring(0, 2);
            if (Fsub.ToLower() != "f_" && Fsub.ToLower() != "r_")
                return Res;
            
            Fsub = Fn.Substring(2, 14);
            if (!FileNameNumCheck(Fsub))
                return Res;
            
            Fsub = Fn.Substring(16, 1);
            if (Fsub != "_")
                    return Res;
 
            Fsub = Fn.Substring(17, 14);
            if (!FileNameNumCheck(Fsub))
                return Res;

            Fsub = Fn.Substring(31, 1);
            if (Fsub != "_")
                return Res;

            Fsub = Fn.Substring(33, 1);
            if (Fsub != ".")
                return Res;

            // RecDate is written only on success; after a failed check it keeps the value from the
            // previous call, so callers use it only when true is returned.
            RecDate = Fn.Substring(2, 14);
            return true;
        }

        /// <summary>
        /// FSub (파일명 Substring) 의 모든 글자가 decimal digit 인지 확인
        /// </summary>
        /// <param name="FSub"></param>
        /// <returns></returns>
        private bool FileNameNumCheck(string FSub)
        {
            bool Res = false;
            // Compares each one-character substring with the ten digit strings in turn; only ASCII
            // '0' to '9' pass, and an empty string returns true because the loop never runs. Each
            // character also counts as one DoEvents call.
            string[] NumArray = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            int a = 0;
            while (a < FSub.Length)
            {
                DoEvents();

                bool FindNum = false;
                string oneChar = FSub.Substring(a, 1);
                for (int b = 0; b < NumArray.Count(); b++)
                {
                    if (oneChar == NumArray[b])
                    {
                        FindNum = true;
                        break;
                    }
                }
                // Every character must be a digit; the first one that is not fails the check.
                if (FindNum == true)
                {
                    a++;
                    continue;
                }
                return Res;
            }
            return true;
        }
        /// <summary>
        /// Swaps the first letter of the given file's name, 'F' to 'R' and any other letter to 'F',
        /// then returns the first path in the six raw lists whose file name equals the result, or
        /// null. It needs the lists from FolderAnalyze_Level1; the match is case-sensitive and
        /// ignores directories.
        /// </summary>
        public string FolderAnalyze_Level1_GetPair(string file)
        {
            string name = Path.GetFileName(file);

            string head = name.Substring(0, 1).Equals("F") ? "R" : "F";
            name = head + name.Substring(1);
            string pair = null;
            foreach (List<string> list in new List<string>[]
            {
                A_NormalF, A_NormalR, A_ImpactF, A_ImpactR, A_ManualF, A_ManualR
            })
            {
                pair = list.Find(s => (Path.GetFileName(s).Equals(name)));
                if (pair != null)
                {
                    return pair;
                }
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        public void FolderAnalyze_Level_1_2()
        {
            #region local 변수 
            // Requires FolderAnalyze_Level1 to have run, since it reads the A_ lists and adds to
            // the lists created there. The front and rear files of one recording both add the same
            // key, so the key lists hold duplicates until RecDupRemove at the end.
            string RecDate = "";

            #endregion 로컬 변수

            NormalRec.Clear();
            ImpactRec.Clear();
            ManualRec.Clear();

            for (int i = 0; i < A_NormalF.Count(); i++)
            {
                DoEvents();

                if (FileNameCheck(ref RecDate, A_NormalF[i]) == true)
                {
                    this.NormalRec.Add(RecDate);
                    NormalF_FullFilePath.Add(new PathItem(A_NormalF[i]));
                    // TotalFileCount is not reset in this method, so it counts on from its current
                    // value, zero after construction.
                    TotalFileCount++;
                }
            }
            for (int i = 0; i < A_NormalR.Count(); i++)
            {
                DoEvents();

                if (FileNameCheck(ref RecDate, A_NormalR[i]) == true)
                {
                    NormalRec.Add(RecDate);
                    NormalR_FullFilePath.Add(new PathItem(A_NormalR[i]));
                    TotalFileCount++;
                }
            }
            for (int i = 0; i < A_ImpactF.Count(); i++)
            {
                DoEvents();

                if (FileNameCheck(ref RecDate, A_ImpactF[i]) == true)
                {
                    ImpactRec.Add(RecDate);
                    ImpactF_FullFilePath.Add(new PathItem(A_ImpactF[i]));
                    TotalFileCount++;
                }
            }
            for (int i = 0; i < A_ImpactR.Count(); i++)
            {
                DoEvents();

                if (FileNameCheck(ref RecDate, A_ImpactR[i]) == true)
                {
                    ImpactRec.Add(RecDate);
                    ImpactR_FullFilePath.Add(new PathItem(A_ImpactR[i]));
                    TotalFileCount++;
                }
            }
            for (int i = 0; i < A_ManualF.Count(); i++)
            {
                DoEvents();

                if (FileNameCheck(ref RecDate, A_ManualF[i]) == true)
                {
                    ManualRec.Add(RecDate);
                    ManualF_FullFilePath.Add(new PathItem(A_ManualF[i]));
                    TotalFileCount++;
                }
            }
            for (int i = 0; i < A_ManualR.Count(); i++)
            {
                DoEvents();

                if (FileNameCheck(ref RecDate, A_ManualR[i]) == true)
                {
                    ManualRec.Add(RecDate);
                    ManualR_FullFilePath.Add(new PathItem(A_ManualR[i]));
                    TotalFileCount++;
                }
            }

            NormalF_FullFilePath.Sort();
            NormalR_FullFilePath.Sort();
            ImpactF_FullFilePath.Sort();
            ImpactR_FullFilePath.Sort();
            ManualF_FullFilePath.Sort();
            ManualR_FullFilePath.Sort();

            // RecDupRemove only drops neighbouring duplicates, so each key list is sorted first;
            // the 14-digit keys all have the same length and sort in numeric order.
            NormalRec.Sort();
            ImpactRec.Sort();
            ManualRec.Sort();
            RecDupRemove(NormalRec);
            RecDupRemove(ImpactRec);
            RecDupRemove(ManualRec);
        }

        #region 2 

        /// <summary>
        /// FolderAnalyze_Level_1_2() 메소드에서 구한
        /// NormalF_FullFilePath, NormalR_FullFilePath, ImpactF_FullFilePath, ImpactR_FullFilePath, ManualF_FullFilePath, ManualR_FullFilePath
        /// 로 Front and Rear 존재 유무를 판단하여
        /// Normal, Impact, Manual 분석 List 구현
        /// </summary>
        /// <returns></returns>
        public bool FolderAnalyze_Level2()
        {
            // Both counters restart here, and TotalFileCount becomes the number of SecondList
            // entries built by the three passes. Only the Manual pass's result is returned, and
            // FolderAnalyze2 returns true in every path.
            bool bRes = true;
            TotalLoopCount = 0;
            TotalFileCount = 0;

            // The second argument picks the VideoType in FolderAnalyze2 and is appended to each
            // entry's text, so event entries end in '.E' or '.M'; Level4 strips those suffixes
            // again for full_file_name.
            bRes = FolderAnalyze2(Normal, "",   NormalF_FullFilePath, NormalR_FullFilePath); 
            bRes = FolderAnalyze2(Impact, ".E",     ImpactF_FullFilePath, ImpactR_FullFilePath);
            bRes = FolderAnalyze2(Manual, ".M",     ManualF_FullFilePath, ManualR_FullFilePath);
            return bRes;
        }

        /// <summary>
        /// Merges one section's front and rear files into Section entries. Each rear file becomes
        /// an 'F_' marker ending in 'R' that is added to the front list, so after sorting a front
        /// file and its rear marker sit side by side. The loop then judges neighbour pairs with
        /// EDR_FileCheck and emits one entry per recording with state Booth, FrontOnly or RearOnly,
        /// or two entries when the names differ.
        /// </summary>
        private bool FolderAnalyze2(List<SecondList> Section
            , string extName
            , List<PathItem> SectionF
            , List<PathItem> SectionR)
        {
            SecondList item;
            string markerName = "";

            VideoType videoType = VideoType.Always;
            if (extName == ".M")
                videoType = VideoType.Manual;
            else if (extName == ".E")
                videoType = VideoType.Impact;

            string markerPath;
            // Example: rear '/d/R_A.mp4' gives 'R_A.mp4R', then 'F_A.mp4R', at '/d/F_A.mp4R'. The
            // markers stay in the caller's front list after this method returns.
            for (int RPos = 0; RPos < SectionR.Count; RPos++)
            {
                markerName = Path.GetFileName(SectionR[RPos].FileName) + "R";
                markerName = "F" + markerName.Substring(1, markerName.Length - 1);
                markerPath = Path.Combine(Path.GetDirectoryName(SectionR[RPos].FullUrl), markerName);
                SectionF.Add(new PathItem(markerPath));
            }
            // After sorting, a front file and the marker of its rear file from the same directory
            // are adjacent with the front first, because the marker path only adds a trailing 'R'.
            SectionF.Sort();

            int nFront = 0;
            while (nFront < SectionF.Count())
            {
                DoEvents();
                // Pairs are judged only while a next element exists; a last element left on its
                // own falls through to the single-item checks below this block.
                if ((nFront + 1 < SectionF.Count()))
                {
                    FileState EDRFileState = EDR_FileCheck(SectionF[nFront].FileName, SectionF[nFront + 1].FileName);

                    // Booth means a '.mp4' front followed by a '.mp4R' marker with the same base
                    // name: one entry with the front path, and both elements are consumed.
                    if (EDRFileState == FileState.Booth)
                    {
                        item = new SecondList();
                        item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(SectionF[nFront].FullUrl);
                        item.text = Path.GetFileNameWithoutExtension(SectionF[nFront].FileName) + extName;
                        item.State = FileState.Booth;
                        item.Select = videoType;
                        Section.Add(item);
                        nFront += 2;
                        TotalFileCount++;       // 150419
                        continue;
                    }
                    else if (EDRFileState == FileState.FrontOnly)
                    {
                        item = new SecondList();
                        item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(SectionF[nFront].FullUrl);
                        item.text = Path.GetFileNameWithoutExtension(SectionF[nFront].FileName) + extName;
                        item.State = FileState.FrontOnly;
                        item.Select = videoType;
                        Section.Add(item);

                        nFront += 1;
                        TotalFileCount++;       // 150419
                        continue;
                    }
                    else if (EDRFileState == FileState.RearOnly)
                    {
                        // The current element is a rear marker with no matching front before it;
                        // the entry's text keeps the marker's 'F_' name, so Level3 and Level4 read
                        // the key and time at the same offsets as for front files.
                        item = new SecondList();
                        // FullUrlWithRPrefix rebuilds the "R_" name and FullUrlWithoutR strips the
                        // trailing "R" from the extension; for example ".../F_x.mp4R" becomes
                        // ".../R_x.mp4".
                        item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(FolderSelectClass.PathItem.FullUrlWithRPrefix(SectionF[nFront]));
                        item.text = Path.GetFileNameWithoutExtension(SectionF[nFront].FileName) + extName;
                        item.State = FileState.RearOnly;
                        item.Select = videoType;
                        Section.Add(item);
                        nFront += 1;
                        TotalFileCount++;
                        continue;
                    }
                    else
                    {
                        // IndFrontRear: a front followed by a marker with a different base name.
                        // Each becomes its own entry, the front as FrontOnly and the marker as
                        // RearOnly, and both elements are consumed.
                        item = new SecondList();
                        item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(SectionF[nFront].FullUrl);
                        item.text = Path.GetFileNameWithoutExtension(SectionF[nFront].FileName) + extName;
                        item.State = FileState.FrontOnly;
                        item.Select = videoType;
                        Section.Add(item);

                        item = new SecondList();
                        item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(FolderSelectClass.PathItem.FullUrlWithRPrefix(SectionF[nFront + 1]));
                        item.text = Path.GetFileNameWithoutExtension(SectionF[nFront + 1].FileName) + extName;
                        item.State = FileState.RearOnly;
                        item.Select = videoType;
                        Section.Add(item);
                        nFront += 2;
                        TotalFileCount += 2;       // 150419
                        continue;
                    }
                }

                // 동영상 List에 마지막 파일만 rear파일 없이 front만 남는 경우
                if (EDR_FileCheck2(SectionF[nFront].FileName) == FileState.FrontOnly)
                {
                    // EDR_FileCheck2 decides by extension alone, so any last name not ending in
                    // '.mp4' is handled below as a rear marker.
                    item = new SecondList();
                    item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(SectionF[nFront].FullUrl);
                    item.text = Path.GetFileNameWithoutExtension(SectionF[nFront].FileName) + extName;
                    item.State = FileState.FrontOnly;
                    item.Select = videoType;
                    Section.Add(item);
                    TotalFileCount++;       // 150419
                    break;
                }

                // 동영상 List에 마지막 파일만 front파일 없이 rear만 남는 경우
                item = new SecondList();
                item.FullFilePath = FolderSelectClass.PathItem.FullUrlWithoutR(FolderSelectClass.PathItem.FullUrlWithRPrefix(SectionF[nFront]));
                item.text = Path.GetFileNameWithoutExtension(SectionF[nFront].FileName) + extName;
                item.State = FileState.RearOnly;
                item.Select = videoType;
                Section.Add(item);
                TotalFileCount++;
                break;
            }
            // Entries are appended to whatever Section already holds, then the whole list is
            // sorted with SecondList's own comparison.
            Section.Sort();

            

            return true;
        }

        /// <summary>
        /// Classifies two neighbouring names by extension, ignoring case: '.mp4' then '.mp4r' gives
        /// Booth when the base names match and IndFrontRear otherwise; two '.mp4' give FrontOnly;
        /// every other combination, including '.mp4r' then '.mp4' or another extension, gives
        /// RearOnly. 'F_A.mp4' with 'F_A.mp4R' gives Booth, with 'F_B.mp4R' IndFrontRear.
        /// </summary>
        private FileState EDR_FileCheck(string a, string b)
        {
            FileState res = FileState.Booth;
            string aExt = Path.GetExtension(a);
            string bExt = Path.GetExtension(b);

            string aName = Path.GetFileNameWithoutExtension(a);
            string bName = Path.GetFileNameWithoutExtension(b);

            if (aExt.ToLower() == ".mp4" && bExt.ToLower() == ".mp4r")
            {
                if (aName.ToLower() != bName.ToLower())
                {
                    res = FileState.IndFrontRear;
                }
                else
                {
                    res = FileState.Booth;
                }
            }
            else if (aExt.ToLower() == ".mp4" && bExt.ToLower() == ".mp4")
            {
                res = FileState.FrontOnly;
            }

            else if (aExt.ToLower() == ".mp4r" && bExt.ToLower() == ".mp4r")
            {
                res = FileState.RearOnly;
            }

            else
                res = FileState.RearOnly;
            return res;
        }

        /// <summary>
        /// Single-name form used for the final element: '.mp4' in any case is FrontOnly, anything
        /// else RearOnly.
        /// </summary>
        private FileState EDR_FileCheck2(string a)
        {
            FileState res = FileState.RearOnly;
            string aExt = Path.GetExtension(a);
            if (aExt.ToLower() == ".mp4")
                res = FileState.FrontOnly;
            return res;
        }

        #endregion 2

        #region 3 
        /// <summary>
        /// Runs after Level2. Event entries whose recording key is also in NormalRec are copied
        /// into Normal, keeping their own Select value; then each entry's RecIndex is set to the
        /// position of its key in the matching key list. Returns false if any key is missing, while
        /// still processing the rest.
        /// </summary>
        public bool FolderAnalyze_Level3()        
        {
            #region 로컬 변수 
            bool bRes = true;
            TotalLoopCount = 0;
            // NormalRec is already sorted and deduplicated by Level_1_2, so this leaves it as it
            // is unless it was changed in between.
            NormalRec.Sort();
            RecDupRemove(NormalRec);
            // 이벤트 파일 List (Impact, Manual) 중 NormalRec 에 있는 항목을 Normal 에 Add
            for (int a = 0; a < Impact.Count; a++)
            {
                DoEvents();

                // IndIndex records the entry's position in Impact, and the copy added to Normal
                // carries the same value; being a new object, the copy gets its own RecIndex below
                // without changing the Impact entry.
                Impact[a].IndIndex = a;
                SecondList item = new SecondList();
                item.FullFilePath = Impact[a].FullFilePath;
                item.text = Impact[a].text;
                item.State = Impact[a].State;
                item.RecIndex = Impact[a].RecIndex;
                item.IndIndex = Impact[a].IndIndex;
                item.Select = Impact[a].Select;

                // text.Substring(2, 14) is the recording key right after the two-character prefix,
                // the same slice FileNameCheck stores as RecDate.
                if (RecSearch(Impact[a].text.Substring(2, 14), NormalRec) >= 0)
                    Normal.Add(item);
            }
            for (int a = 0; a < Manual.Count; a++) 
            {
                DoEvents();

                Manual[a].IndIndex = a;
                SecondList item = new SecondList();
                item.FullFilePath = Manual[a].FullFilePath;
                item.text = Manual[a].text;
                item.State = Manual[a].State;
                item.RecIndex = Manual[a].RecIndex;
                item.IndIndex = Manual[a].IndIndex;
                item.Select = Manual[a].Select;

                if (RecSearch(Manual[a].text.Substring(2, 14), NormalRec) >= 0)
                    Normal.Add(item);
            }

            // Merged entries are reordered by text, which starts with the prefix and the key, so
            // copies fall among the normal entries of the same recording.
            Normal.Sort((a, b) => a.text.CompareTo(b.text));
            #endregion 로컬변수
            for (int i = 0; i < Normal.Count; i++)
            {
                DoEvents();

                // A key missing from NormalRec sets the result to false and leaves RecIndex at its
                // previous value.
                int nSearched = RecSearch(Normal[i].text.Substring(2, 14), NormalRec);
                if (nSearched >= 0)
                {
                    Normal[i].RecIndex = nSearched;
                }
                else
                    bRes = false;
            }
            for (int i = 0; i < Impact.Count; i++)
            {
                DoEvents();

                // Impact keys index into ImpactRec, not NormalRec, and Select is forced to Impact;
                // the copies in Normal keep their index into NormalRec set above.
                int nSearched = RecSearch(Impact[i].text.Substring(2, 14), ImpactRec);
                if (nSearched >= 0)
                {
                    Impact[i].RecIndex = nSearched;
                    Impact[i].Select = VideoType.Impact;
                }
                else
                    bRes = false;
            }

            for (int i = 0; i < Manual.Count; i++)
            {
                DoEvents();

                int nSearched = RecSearch(Manual[i].text.Substring(2, 14), ManualRec);
                if (nSearched >= 0)
                {
                    Manual[i].RecIndex = nSearched;
                    Manual[i].Select = VideoType.Manual;
                }
                else
                    bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Level3 메서드 에서 SecondList 개별 요소에  NormalRec 항목 별 인덱스 확보
        /// </summary>
        /// <param name="word"></param>
        /// <param name="Rec"></param>
        /// <returns></returns>
        private int RecSearch(string word, List<string> Rec)
        {
            // Linear scan returning the first equal position or -1; each element visited also
            // counts a DoEvents call, so Level3's work grows with entries times keys.
            for (int i = 0; i < Rec.Count(); i++)
            {
                DoEvents();
                if (Rec[i] == word)
                {
                    return i;
                }
            }
            return -1;
        }


        #endregion 3

        #region 4
        /// <summary>
        /// Converts the analysis into ListData in the singleton: per kind, one date entry per
        /// recording key and one time entry per SecondList. Time entries take their clock text and
        /// timestamp from the second 14-digit field of text, and their FileName is
        /// '&lt;key&gt;_&lt;timestamp&gt;', which Level6 splits at '_'. Must follow Level3, because
        /// RecIndex indexes the key lists; results are appended without clearing.
        /// </summary>
        public bool FolderAnalyze_Level4()
        {
            bool bRes = true;
            TotalLoopCount = 0;
            bool init_chk = false;

            SingletonClass pS = SingletonClass.GetInstance();
            for (int nItem = 0; nItem < NormalRec.Count; nItem++)
            {
                DoEvents();

                ListData item = new ListData();
                // Date entry text is the key formatted by parseFileName; its FileName is the bare
                // key, which BuildRecIndex matches against the date part of time entries.
                item.text = parseFileName(NormalRec[nItem]);
                item.RecIndex = 0;
                item.Select = VideoType.Always;
                item.State = FileState.Rec;
                item.Error = false;
                item.IsChecktBoxVisible = false;
                item.FileName = NormalRec[nItem].Substring(0, 14);
                item.chk = init_chk;
                pS.Always_Date_Video_List.Add(item);
            }
            foreach (SecondList entry in Normal)
            {
                DoEvents();

                ListData item = new ListData();

                item.FullFilePath = entry.FullFilePath;
                // Example: text 'F_20150101120000_20150101120530_N.E' gives text '12:05:30',
                // FileName '20150101120000_20150101120530' and full_file_name
                // 'F_20150101120000_20150101120530_N'.
                item.text = (entry.text.Substring(25, 2) + ":" + entry.text.Substring(27, 2) + ":" + entry.text.Substring(29, 2));
                item.RecIndex = entry.RecIndex;
                item.Select = entry.Select;
                // Colour follows Select, so event copies added to Normal by Level3 show in their
                // event colour.
                if (item.Select == VideoType.Always)
                    item.ForeCcolor = ListData.normalBrush;
                else if (item.Select == VideoType.Impact)
                    item.ForeCcolor = ListData.redBrush;
                else
                    item.ForeCcolor = ListData.greenBrush;

                item.State = entry.State;
                item.Error = false;
                item.IsChecktBoxVisible = false;
                item.FileName = NormalRec[item.RecIndex] + "_" + entry.text.Substring(17, 14);

                if (entry.text.EndsWith(".E") || entry.text.EndsWith(".M"))
                {
                    item.full_file_name = entry.text.Substring(0, entry.text.Length - 2);
                }
                else
                {
                    item.full_file_name = entry.text;
                }

                item.chk = init_chk;
                // DateTime.Parse reads 'yyyy/MM/dd HH:mm:ss' using the current culture; digits
                // that do not form a valid date and time make it throw. DateTick then holds the
                // timestamp's ticks.
                DateTime DT = DateTime.Parse(entry.text.Substring(17, 4) + "/" + entry.text.Substring(21, 2) + "/" + entry.text.Substring(23, 2) + " " + entry.text.Substring(25, 2) + ":" + entry.text.Substring(27, 2) + ":" + entry.text.Substring(29, 2));
                item.DateTick = DT.Ticks;
                pS.Always_Time_Video_List.Add(item);
            }
            for (int nItem = 0; nItem < ImpactRec.Count; nItem++)
            {
                DoEvents();

                ListData item = new ListData();
                // Same layout as parseFileName, written out inline.
                item.text = ImpactRec[nItem].Substring(0, 4) + "/" + ImpactRec[nItem].Substring(4, 2) + "/" + ImpactRec[nItem].Substring(6, 2) + " " + ImpactRec[nItem].Substring(8, 2) + ":" + ImpactRec[nItem].Substring(10, 2) + ":" + ImpactRec[nItem].Substring(12, 2);
                item.RecIndex = 0;
                item.Select = VideoType.Impact;
                item.State = FileState.Rec;
                item.Error = false;
                item.IsChecktBoxVisible = false;
                item.FileName = ImpactRec[nItem].Substring(0, 14);
                item.chk = init_chk;
                pS.Impact_Date_Video_List.Add(item);
            }

            foreach (SecondList entry in Impact)
            {
                DoEvents();

                ListData item = new ListData();

                item.FullFilePath = entry.FullFilePath;
                item.text = (entry.text.Substring(25, 2) + ":" + entry.text.Substring(27, 2) + ":" + entry.text.Substring(29, 2));
                item.RecIndex = entry.RecIndex;
                item.Select = entry.Select;
                // Each Impact entry gets its own new red brush, rather than the shared
                // ListData.redBrush used in the Normal list.
                item.ForeCcolor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                item.State = entry.State;
                item.Error = false;
                item.IsChecktBoxVisible = false;
                // RecIndex here is a position in ImpactRec, set by Level3.
                item.FileName = ImpactRec[item.RecIndex] + "_" + entry.text.Substring(17, 14);

                if (entry.text.EndsWith(".E") || entry.text.EndsWith(".M"))
                {
                    item.full_file_name = entry.text.Substring(0, entry.text.Length - 2);
                }
                else
                {
                    item.full_file_name = entry.text;
                }

                item.chk = init_chk;
                DateTime DT = DateTime.Parse(entry.text.Substring(17, 4) + "/" + entry.text.Substring(21, 2) + "/" + entry.text.Substring(23, 2) + " " + entry.text.Substring(25, 2) + ":" + entry.text.Substring(27, 2) + ":" + entry.text.Substring(29, 2));
                item.DateTick = DT.Ticks;
                pS.Impact_Time_Video_List.Add(item);
            }

            for (int nItem = 0; nItem < ManualRec.Count; nItem++)
            {
                DoEvents();

                ListData item = new ListData();
                item.text = ManualRec[nItem].Substring(0, 4) + "/" + ManualRec[nItem].Substring(4, 2) + "/" + ManualRec[nItem].Substring(6, 2) + " " + ManualRec[nItem].Substring(8, 2) + ":" + ManualRec[nItem].Substring(10, 2) + ":" + ManualRec[nItem].Substring(12, 2);
                item.RecIndex = 0;
                item.Select = VideoType.Manual;
                item.State = FileState.Rec;
                item.Error = false;
                item.IsChecktBoxVisible = false;
                item.FileName = ManualRec[nItem].Substring(0, 14);
                item.chk = init_chk;
                pS.Manual_Date_Video_List.Add(item);
            }

            foreach (SecondList entry in Manual)
            {
                DoEvents();

                ListData item = new ListData();

                item.FullFilePath = entry.FullFilePath;
                item.text = (entry.text.Substring(25, 2) + ":" + entry.text.Substring(27, 2) + ":" + entry.text.Substring(29, 2));
                item.RecIndex = entry.RecIndex;
                item.Select = entry.Select;
                item.ForeCcolor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 0));
                item.State = entry.State;
                item.Error = false;
                item.IsChecktBoxVisible = false;
                item.FileName = ManualRec[item.RecIndex] + "_" + entry.text.Substring(17, 14);
                if (entry.text.EndsWith(".E") || entry.text.EndsWith(".M"))
                {
                    item.full_file_name = entry.text.Substring(0, entry.text.Length - 2);
                }
                else
                {
                    item.full_file_name = entry.text;
                }

                item.chk = init_chk;
                DateTime DT = DateTime.Parse(entry.text.Substring(17, 4) + "/" + entry.text.Substring(21, 2) + "/" + entry.text.Substring(23, 2) + " " + entry.text.Substring(25, 2) + ":" + entry.text.Substring(27, 2) + ":" + entry.text.Substring(29, 2));
                item.DateTick = DT.Ticks;
                pS.Manual_Time_Video_List.Add(item);
            }
            return bRes;
        }

        /// <summary>
        /// 인자로 주어진 파일이름의 날짜 시간을 yyyy/MM/dd HH:mm:ss 형태로 파싱해주는 함수
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string parseFileName(string fileName)
        {
            // Formats the first 14 characters as 'yyyy/MM/dd HH:mm:ss' by slicing only, without
            // checking digits: '20150101120530' becomes '2015/01/01 12:05:30'. Shorter strings
            // throw.
            return fileName.Substring(0, 4) + "/" +
                    fileName.Substring(4, 2) + "/" +
                    fileName.Substring(6, 2) + " " +
                    fileName.Substring(8, 2) + ":" +
                    fileName.Substring(10, 2) + ":" +
                    fileName.Substring(12, 2);
        }
        #endregion 4

        #region 6 
        /// <summary>
        /// Runs after Level4: each time list is replaced by the filtered list BuildRecIndex
        /// returns, while each date list is rebuilt in place. Always returns true.
        /// </summary>
        public bool FolderAnalyze_Level6()
        {
            bool res = true;

            SingletonClass pSingleton = SingletonClass.GetInstance();
            pSingleton.Always_Time_Video_List = BuildRecIndex(pSingleton.Always_Date_Video_List, pSingleton.Always_Time_Video_List);
            pSingleton.Impact_Time_Video_List = BuildRecIndex(pSingleton.Impact_Date_Video_List, pSingleton.Impact_Time_Video_List);
            pSingleton.Manual_Time_Video_List = BuildRecIndex(pSingleton.Manual_Date_Video_List, pSingleton.Manual_Time_Video_List);

            return res;
        }

        /// <summary>
        /// Rebuilds the date list from the time list, dropping broken files. A date entry is
        /// emitted whenever the date changes or a nonzero RecordWidth differs from the previous
        /// width, so one date can appear more than once. Each time item's RecIndex then points at
        /// the latest entry.
        /// </summary>
        private static List<ListData> BuildRecIndex(List<ListData> dateVideos, List<ListData> timeVideos)
        {
            // With no date entries the time list comes back unchanged, broken files included.
            if (dateVideos.Count > 0)
            {
                // The date entries are copied to an array first because dateVideos is cleared and
                // refilled from matches found in this array.
                ListData[] dateItems = new ListData[dateVideos.Count];
                dateVideos.CopyTo(dateItems, 0);
                dateVideos.Clear();

                int recodeIndex = 0;
                string dateItem = null;
                int dashIndex;
                string prevDate = "";
                long prevWidth = 0;

                // The returned list object is new but holds the same ListData objects, whose
                // RecIndex is changed below; FolderAnalyze_Level6 stores it in place of the old
                // list.
                timeVideos = timeVideos.Where(t => !t.is_broken_file).ToList();

                foreach (ListData timeItem in timeVideos)
                {
                    // Items whose FileName has no '_' are kept, but their RecIndex is left
                    // untouched.
                    dashIndex = timeItem.FileName.IndexOf('_');
                    if (dashIndex >= 0)
                    {
                        dateItem = timeItem.FileName.Substring(0, dashIndex);

                        bool dateNotMatched = !prevDate.Equals(dateItem);
                        // A width change counts only when both the current width and the width
                        // saved at the last emitted entry are nonzero: 1280 then 640 starts a new
                        // date entry, while 0 then 640 or 640 then 0 do not.
                        bool widthNotMatched = timeItem.RecordWidth != 0 && (prevWidth != 0 && prevWidth != timeItem.RecordWidth);
                        if (dateNotMatched || widthNotMatched)
                        {
                            ListData sameNameItem = dateItems.Where(d => dateItem.Equals(d.FileName)).FirstOrDefault();
                            // With no date entry of that name the item is skipped without setting
                            // RecIndex and prevDate stays unchanged, so the next item with the
                            // same date retries the lookup.
                            if (sameNameItem == null)
                                continue;

                            ListData item = cloneRec(sameNameItem);

                            // New date entries are numbered 0, 1, 2 in emission order, matching
                            // their positions in the rebuilt list.
                            item.RecIndex = recodeIndex;
                            dateVideos.Add(item);

                            recodeIndex++;
                            prevDate = dateItem;
                            prevWidth = timeItem.RecordWidth;
                        }
                        // Each time item points at the most recently emitted date entry; before
                        // any exists this gives -1, which happens only for a FileName starting
                        // with '_', since prevDate starts empty.
                        timeItem.RecIndex = recodeIndex - 1;
                    }
                }
            }
            return timeVideos;
        }

        /// <summary>
        /// Copies the listed properties into a new ListData; RecIndex is set by the caller, and
        /// properties not listed, such as FullFilePath, stay at their defaults.
        /// </summary>
        private static ListData cloneRec(ListData sameNameItem)
        {
            ListData item = new ListData()
            {
                IndIndex = sameNameItem.IndIndex,
                chk = sameNameItem.chk,
                DateTick = sameNameItem.DateTick,
                Duration = sameNameItem.Duration,
                Error = sameNameItem.Error,
                FileName = sameNameItem.FileName,
                ForeCcolor = sameNameItem.ForeCcolor,
                IsChecktBoxVisible = sameNameItem.IsChecktBoxVisible,
                RecordHeight = sameNameItem.RecordHeight,
                RecordWidth = sameNameItem.RecordWidth,
                Select = sameNameItem.Select,
                State = sameNameItem.State,
                text = sameNameItem.text,
                TimeScale = sameNameItem.TimeScale
            };

            return item;
        }
        #endregion 6

        /// <summary>
        /// Folderanalyze 실행시 분석 폴더 전체 파일량에 따라
        /// 폴더 분석 모듈 및 파일유효성 체크 진행 상황을 dispatcher 에게 알려 바쁘시간 알려줌
        /// </summary>
        private void DoEvents()
        {
            // Every call counts, but only each fifth one yields: it queues ExitFrames at
            // Background priority and runs a nested dispatcher loop, which handles pending
            // higher-priority work such as input and rendering before ExitFrames ends it. Handlers
            // queued on the dispatcher can therefore run in the middle of the analysis.
            this.TotalLoopCount++;
            if (this.TotalLoopCount % 5 == 0)
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
                Dispatcher.PushFrame(frame);
            }
        }

        /// <summary>
        /// DoEvents 메서드에서 사용됨
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            // Setting Continue to false makes PushFrame in DoEvents return once this callback
            // finishes.
            return null;
        }
    }

    #endregion FolderAnalyze
}
