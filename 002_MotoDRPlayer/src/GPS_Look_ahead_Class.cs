/*
 * Loads per-second GPS and acceleration samples from recorded video files into the shared
 * GPS_SENSOR_DATA slot arrays. ExecuteStart and Execute walk the file list chosen by m_PlaySelect
 * and take each file's start time from its name. They read the movie header for timescale and
 * duration, then call GpsSensorData_Get, which writes one slot per sample starting at fileIndex *
 * GSENSOR_FIXED_COUNT + SensorOffset. m_PlayLast_Index must be set first because it bounds the
 * list, and m_Hour/m_Minute/m_Second and m_Timescale/m_Duration carry state between these calls.
 * Reset_GPSTrace separately keeps a binary log file at exactly 65536 fixed-size records.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace Moto_DR_Player
{
    public class GPS_Look_ahead_Class
    {
        /// <summary>
        /// Folder that holds the GPS log file; Reset_GPSTrace joins it to the file name with a
        /// backslash.
        /// </summary>
        public string m_UserFolder;

        public class GPSItem       //Structure:信号クラス
        {
            public int Hour;
            public int Minute;
            public int Second;

            public float lat;
            public float lon;
        }
        
        /// <summary>
        /// Reset_GPSTrace uses this value plus one, 65536, as the fixed record count of the log
        /// file.
        /// </summary>
        int m_GPSTraceMask = 65535;

        /// <summary>
        /// Working clock shared by the load methods: Get_Start_Time sets it from a file name,
        /// timeDown steps it back, and GpsSensorData_Get advances it one second per written sample,
        /// so after a load it points just past the last sample.
        /// </summary>
        public int m_Hour;  //始動時間
        public int m_Minute;
        public int m_Second;

        /// <summary>
        /// Header values of the most recent file; GpsSensorData_Get caps its sample count at
        /// m_Duration / m_Timescale whole seconds.
        /// </summary>
        public uint m_Timescale;
        public uint m_Duration;

        /// <summary>
        /// Ric再生か、走行中常時録画か
        /// </summary>
        public VideoType m_PlaySelect;

        /// <summary>
        /// 再生側で最後に再生を指示したファイルのインデックス
        /// </summary>
        public int m_PlayLast_Index;

        /// <summary>
        /// イベント再生か常時録画データかをフォルダ名（“EVENT”または”NORMAL”）で表す
        /// </summary>
        public string m_FolderSelect;

        //プロパティ
        public GPS_SENSOR_DATA m_GPS_SENSOR_DATA;

        //関数
        public GPS_Look_ahead_Class()
        {
            // The slot arrays are one shared instance, so building another GPS_Look_ahead_Class
            // wipes whatever an earlier instance had loaded. The loop bounds of 16, 8 and 87000
            // must match the array sizes allocated in GPS_SENSOR_DATA.GetInstance, or the loops
            // throw.
            m_GPS_SENSOR_DATA = GPS_SENSOR_DATA.GetInstance();

            for (int i = 0; i < 16; i++)
            {
                m_GPS_SENSOR_DATA.IQVer[i] = '\0';
                m_GPS_SENSOR_DATA.IQBuildDate[i] = '\0';
            }

            for (int i = 0; i < 8; i++)
            {
                m_GPS_SENSOR_DATA.identify[i] = '\0';
            }

            for (int i = 0; i < 87000; i++)
            {
                m_GPS_SENSOR_DATA.FileIndex[i] = 0;
                m_GPS_SENSOR_DATA.MapOut[i] = false;
                m_GPS_SENSOR_DATA.Dataavailable[i] = false;

                // Each slot gets a fresh GPSDATA with zero sensor and RMC values and a "00:00:00"
                // time label; GpsSensor_Clear with end_index -1 repeats the same reset.
                m_GPS_SENSOR_DATA.GPS[i] = new GPSDATA();
                m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.x = 0;
                m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.y = 0;
                m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.z = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Status = (char)0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Hour = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Minute = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Second = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.NSInd = (char)0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Latitude = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.EWInd = (char)0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Longitude = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Speed = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Angle = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Asltitude = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Year = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Month = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Day = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.width = 0;
                m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.height = 0;
                m_GPS_SENSOR_DATA.GPS[i].AxisX = "00:00:00";
            }

            m_PlayLast_Index = 0;
        }
                
        //--------------------------------------------------------------
        /// <summary>
        /// getMvhdr.cから移植　リアカメ向き
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="creation_time"></param>
        /// <param name="modification_time"></param>
        /// <param name="timescale"></param>
        /// <param name="duration"></param>
        /// <param name="recWidth"></param>
        /// <param name="recHeight"></param>
        /// <returns></returns>
        public int Mvhdr_get(
            string FilePath,
            ref uint creation_time,
            ref uint modification_time,
            ref uint timescale,
            ref uint duration,
            ref Int64 recWidth,
            ref Int64 recHeight
            )
        {
            // Returns 0 only when the header is found and is not version 1. Any other case,
            // including a missing file or a thrown exception, returns 1 and leaves the ref outputs
            // and m_Timescale/m_Duration unchanged.
            int ret = 1;
            

            try
            {
                if (File.Exists(FilePath))
                {
                    using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buf = new byte[18 * 1024];


                        uint moov_size;
                        uint mvhd_size;


                        ulong byte_offset = 0;

                        fs.Seek((Int64)byte_offset, SeekOrigin.Begin);
                        fs.Read(buf, 0, (18 * 1024));

                        // Reads the big-endian size stored at byte 28 and skips 28 plus that size.
                        // The size found there is then skipped too, and the next 384 bytes are
                        // parsed as the header. For example, a value of 20 at byte 28 puts the
                        // next size word at offset 48 in the buffer.
                        moov_size = read32_new(buf, 28);
                        byte_offset = byte_offset + (ulong)(28 + moov_size);

                        // Keeps the next 4-byte size read inside the 18 KB buffer.
                        if (byte_offset >= ((ulong)buf.Length - 4))
                        {
                            throw (new Exception("Read byte error"));
                        }

                        mvhd_size = read32_new(buf, (int)byte_offset);
                        byte_offset = byte_offset + (ulong)mvhd_size;

                        // Keeps the 384-byte read within the file; a shorter file fails here
                        // instead of parsing a partly filled buffer.
                        if (byte_offset >= ((ulong)fs.Length - 384))
                        {
                            throw (new Exception("Read byte error"));
                        }

                        fs.Seek((Int64)byte_offset, SeekOrigin.Begin);
                        fs.Read(buf, 0, 384);

                        mvhd_size = read32_new(buf, 0);

                        // The top byte of the word at 16 is treated as a version. Only a value
                        // other than 1 is parsed, with creation, modification, timescale and
                        // duration as 32-bit words at 20, 24, 28 and 32.
                        if (((read32_new(buf, 16) >> 24) != 1))
                        {
                            creation_time = read32_new(buf, 20);
                            modification_time = read32_new(buf, 24);
                            timescale = read32_new(buf, 28);
                            duration = read32_new(buf, 32);

                            m_Timescale = timescale;
                            m_Duration = duration;

                            // Width and height are set only when the tag 'tkhd' sits at byte 128.
                            // Each is a big-endian 16-bit value, so bytes 0x07, 0x80 give 1920.
                            // Otherwise recWidth and recHeight keep what the caller passed.
                            if ((buf[128] == System.Convert.ToByte('t')) &&
                                (buf[129] == System.Convert.ToByte('k')) &&
                                (buf[130] == System.Convert.ToByte('h')) &&
                                (buf[131] == System.Convert.ToByte('d'))
                                )
                            {
                                recWidth = (buf[208] * 256) | (buf[209]);
                                recHeight = (buf[212] * 256) | (buf[213]);
                            }

                            ret = 0;
                        }

                        fs.Close();
                    }
                }

            }
            catch (System.Exception ex)
            {
            }
            return ret;
        }

        //--------------------------------------------------------------
        /// <summary>
        /// 再生で使用した数
        /// </summary>
        public void Reset()
        {
            m_PlayLast_Index = 0;
        }

        public void Reset_GPSTrace()
        {
            // The blank record written for padding: Available is false and the two byte arrays are
            // sized to fit the marshalled structure layout.
            GPSLOG gpsLog = new GPSLOG();
            gpsLog.Available = false;
            gpsLog.RecAndTime = new byte[32];
            gpsLog.sensorTime = new byte[8];

            try
            {
                string logFilepath = m_UserFolder + "\\" + "FENLEVEL_DVR_GPSLOG.bin";

                if (File.Exists(logFilepath))
                {
                    FileInfo fi = new FileInfo(logFilepath);
                    // Record size comes from the marshalled GPSLOG layout, so a change to that
                    // structure changes the expected file length and triggers a resize on the next
                    // call.
                    int log_byte = Marshal.SizeOf(gpsLog);

                    // A file that already holds exactly 65536 records is left alone.
                    if (fi.Length != (m_GPSTraceMask + 1) * log_byte)
                    {
                        if (fi.Length > (m_GPSTraceMask + 1) * log_byte)
                        {
                            //最終LOG64ファイル分を別ファイルに保存
                            string logFilepath_ch = m_UserFolder + "\\" + "FENLEVEL_DVR_GPSLOG.bin.cp";
                            // Clears any leftover copy first so FileMode.Create and the later
                            // File.Move see no existing target.
                            File.Delete(logFilepath_ch);

                            int byte_cnt = Marshal.SizeOf(gpsLog);
                            Byte[] bin = new Byte[byte_cnt];
                            //構造体からバイト配列へ
                            GCHandle h = GCHandle.Alloc(bin, GCHandleType.Pinned);
                            Marshal.StructureToPtr(gpsLog, h.AddrOfPinnedObject(), false);
                            h.Free();

                            using FileStream fsOut_ch = new FileStream(logFilepath_ch, FileMode.Create);
                            using BinaryWriter bwOut_ch = new BinaryWriter(fsOut_ch);

                            using FileStream fsIn = new FileStream(logFilepath, FileMode.Open);
                            using BinaryReader brIn = new BinaryReader(fsIn);

                            // end_pos counts whole records, and start_pos is the first of the last
                            // 65536. The reader starts at start_pos, so the loop copies the last
                            // 65536 records of the file.
                            int end_pos = (int)fi.Length / log_byte;
                            int start_pos = end_pos - (m_GPSTraceMask + 1);
                            fsIn.Seek((long)start_pos * log_byte, SeekOrigin.Begin);
                            for (int i = start_pos; i < start_pos + (m_GPSTraceMask + 1); i++)
                            {
                                brIn.Read(bin, 0, byte_cnt);
                                bwOut_ch.Write(bin);
                            }

                            brIn.Close();
                            fsIn.Close();
                            bwOut_ch.Close();
                            fsOut_ch.Close();

                            // The original is deleted before File.Move because File.Move fails
                            // when the target name exists.
                            File.Delete(logFilepath);
                            File.Move(logFilepath_ch, logFilepath);

                        }
                        else
                        {
                            int byte_cnt = Marshal.SizeOf(gpsLog);
                            Byte[] bin = new Byte[byte_cnt];
                            //構造体からバイト配列へ
                            GCHandle h = GCHandle.Alloc(bin, GCHandleType.Pinned);
                            Marshal.StructureToPtr(gpsLog, h.AddrOfPinnedObject(), false);
                            h.Free();
                            //差分のバイト数がlog_byte で余っている数
                            long plus_byte_cnt = ((m_GPSTraceMask + 1) * log_byte - fi.Length) / log_byte;

                            using FileStream fsOut_ch = new FileStream(logFilepath, FileMode.Append);
                            using BinaryWriter bwOut_ch = new BinaryWriter(fsOut_ch);

                            for (int i = 0; i < (int)plus_byte_cnt; i++)
                            {
                                bwOut_ch.Write(bin);
                            }
                            bwOut_ch.Close();
                            fsOut_ch.Close();

                        }
                    }
                }
                else
                {
                    using FileStream fsOut = new FileStream(logFilepath, FileMode.Create);
                    using BinaryWriter bwOut = new BinaryWriter(fsOut);

                    int byte_cnt = Marshal.SizeOf(gpsLog);
                    Byte[] bin = new Byte[byte_cnt];
                    //構造体からバイト配列へ
                    GCHandle h = GCHandle.Alloc(bin, GCHandleType.Pinned);
                    Marshal.StructureToPtr(gpsLog, h.AddrOfPinnedObject(), false);
                    h.Free();

                    // No log file yet: creates one filled with 65536 blank records.
                    for (int i = 0; i < m_GPSTraceMask + 1; i++)
                    {
                        bwOut.Write(bin);
                    }
                    bwOut.Close();
                    fsOut.Close();
                }


            }
            catch (System.Exception ex)
            {
                // Any I/O failure is only logged; the file may then be left at its old size or,
                // during truncation, as a separate .cp copy.
                Common.Log("Reset_GPSTrace " + ex.Message);
            }
        }


        //--------------------------------------------------------------
        /// <summary>
        /// 指定ファイル前後のファイルからセンサーデータを読み込みます。
        /// 
        /// 返却値 0:成功、 1:失敗
        /// </summary>
        /// <param name="reqClear"></param>
        /// <param name="fIndex"></param>
        /// <returns></returns>
        public int ExecuteStart(bool reqClear, int fIndex)
        {
            // Returns 0 after a file has been read or the tail has been filled; it stays 1 if
            // every file in the window was already loaded, and a failed read also returns nonzero.
            int ret = 1;
            int fileIndex = fIndex;

            ListData lsData = null;
            bool findHeadInfo = true;
            // Each list index owns a block of GSENSOR_FIXED_COUNT slots; this start value is used
            // only if the first list lookup inside the window fails.
            int offset = fileIndex * EDR_Const.GSENSOR_FIXED_COUNT;

            //read up down
            int read_up = fileIndex - (int)Math.Floor(3.5);
            int read_down = fileIndex + (int)Math.Ceiling(3.5);

            if (m_PlayLast_Index > 0)
            {
                if (read_down >= m_PlayLast_Index)
                {
                    read_down = m_PlayLast_Index;
                }
            }
            else
            {
                // With no last index set, only index 0 is visited, because -1 is skipped.
                read_up = -1;
                read_down = 0;
            }

            for (int i = read_up; i <= read_down; i++)
            {
                DoEvents();

                if (i < 0) { continue; }

                // Done once, on the first non-negative index: optional full clear, then the
                // SensorOffset lead slots before the first file are labelled.
                if (findHeadInfo)
                {
                    lsData = this.FileInfo_Get(i);
                    if (null == lsData)
                    {
                        break;
                    }

                    // Only the name matters here: Get_Start_Time reads digits at fixed character
                    // positions, and the added "F_" keeps those positions as they are in the
                    // stored name.
                    string sFullPath = ("F_" + lsData.FileName);

                    findHeadInfo = false;

                    if (reqClear)
                    {
                        // end_index -1 resets all 87000 slots; the time arguments are not used on
                        // that path.
                        GpsSensor_Clear(0, -1, m_Hour, m_Minute, m_Second);
                    }

                    if (Get_Start_Time(0, ref m_Hour, ref m_Minute, ref m_Second, sFullPath) != 0)
                    {
                        break;
                    }

                    // Two steps back: offset_time_fill labels slot SensorOffset-1 with this time
                    // and counts further back toward slot 0. For example, a start of 10:00:00
                    // gives 09:59:58 at SensorOffset-1.
                    timeDown(ref m_Hour, ref m_Minute, ref m_Second);
                    timeDown(ref m_Hour, ref m_Minute, ref m_Second);
                    offset_time_fill(EDR_Const.SensorOffset, m_Hour, m_Minute, m_Second);
                }

                // The first data slot of file i acts as its loaded flag, so files already read are
                // skipped.
                if (m_GPS_SENSOR_DATA.Dataavailable[i * EDR_Const.GSENSOR_FIXED_COUNT + EDR_Const.SensorOffset] == false)
                {
                    string sFrontMovie, sTargetMovie;
                    lsData = this.FileInfo_Get(i);
                    if (lsData != null)
                    {
                        // The front recording is preferred; the rear one is used only when
                        // FileName_Get returns "".
                        sFrontMovie = FileName_Get(lsData);

                        if (sFrontMovie != "")
                        {
                            sTargetMovie = sFrontMovie;
                        }
                        else
                        {
                            sTargetMovie = Rear_FileName_Get(lsData);
                        }

                        // A file whose name yields no time is skipped, and the loop moves on to
                        // the next index.
                        if (this.Get_Start_Time(0, ref m_Hour, ref m_Minute, ref m_Second, sTargetMovie) != 0)
                        {
                            continue;
                        }
                        
                        // One second back from the name time, which becomes the label of the
                        // file's first sample.
                        timeDown(ref m_Hour, ref m_Minute, ref m_Second);

                        if (sTargetMovie != "")
                        {
                            UInt32 creation_time = 0;
                            UInt32 modification_time = 0;
                            Int64 recWidth = 0;
                            Int64 recHeight = 0;

                            // Passing m_Timescale and m_Duration by ref lets the header overwrite
                            // them directly; they are zeroed when the read fails. A zero timescale
                            // later leaves the sample count uncapped.
                            ret = this.Mvhdr_get(sTargetMovie, ref creation_time, ref modification_time, ref m_Timescale, ref m_Duration, ref recWidth, ref recHeight);
                            if (ret != 0)
                            {
                                m_Timescale = 0;
                                m_Duration = 0;
                            }

                        }
                        else
                        {
                            m_Timescale = 0;
                            m_Duration = 0;
                        }

                        offset = i * EDR_Const.GSENSOR_FIXED_COUNT + EDR_Const.SensorOffset;

                        // offset comes back advanced past the written samples, and
                        // m_Hour/m_Minute/m_Second come back one second past the last sample.
                        ret = GpsSensorData_Get(sTargetMovie, i, ref offset, ref m_Hour, ref m_Minute, ref m_Second);

                        int updIndex = offset;

                        if (ret != 0)
                        {
                            break;
                        }

                        lsData.TimeScale = m_Timescale;
                        lsData.Duration = m_Duration;

                        // Files before the last index keep the loop going; reaching the last file
                        // ends it with a tail fill.
                        if (i < m_PlayLast_Index)
                        {
                            continue;
                        }

                        // Fills 71 slots (updIndex through updIndex + 70 inclusive) after the last
                        // file's data with advancing time labels and zero sensor values.
                        GpsSensor_Clear(updIndex, updIndex + 70, m_Hour, m_Minute, m_Second);
                        ret = 0;
                        break;
                    }
                    else
                    {
                        // When the lookup fails, the 71 slots at offset are filled instead, and
                        // ret keeps whatever the last call set.
                        GpsSensor_Clear(offset, offset + 70, m_Hour, m_Minute, m_Second);
                        break;
                    }
                }
            }

            return ret;
        }
        //--------------------------------------------------------------
        //--------------------------------------------------------------

        /// <summary>
        /// fIndexで指定されたファイルから順に向かってのセンサーデータを読み込みます。
        /// </summary>
        /// <param name="executeNum">ここで指定した数のファイル先読みを行います。</param>
        /// <param name="fIndex">ファイルリストのインデックス</param>
        /// <returns>0:成功　1:失敗</returns>
        public int Execute(bool reqClear, int executeNum, int fIndex)
        {
            // Returns 1 when executeNum is 0 or less or when a read or list lookup fails. It
            // returns 0 after a successful read, whether that read ends at the last file or just
            // uses up the passes.
            int ret = 1;
            int fileIndex = fIndex;
            int executeCount = executeNum;

            if (executeCount > 0)
            {
                ListData lsData;

                bool findEmpty = false;

                for (int i = executeCount; i > 0; i--)
                {
                    findEmpty = false;
                    // Each pass checks at most three files for one not yet loaded, advancing with
                    // GetNext_FileIndex, which stops at m_PlayLast_Index. If all three are loaded,
                    // the pass does no work and fileIndex stays three files further on.
                    for (int j = 0; j < 3; j++)
                    {
                        DoEvents();
                        if (m_GPS_SENSOR_DATA.Dataavailable[fileIndex * EDR_Const.GSENSOR_FIXED_COUNT + EDR_Const.SensorOffset] == false)
                        {
                            findEmpty = true;
                            break;
                        }

                        fileIndex = GetNext_FileIndex(fileIndex);
                    }

                    if (findEmpty)
                    {

                        // From here the steps match one iteration of the ExecuteStart loop: name
                        // to time, one second back, header read, then samples.
                        lsData = FileInfo_Get(fileIndex);
                        if (null != lsData)
                        {
                            string sFrontMovie = FileName_Get(lsData);
                            string sTargetMovie = "";

                            if (sFrontMovie != "")
                            {
                                sTargetMovie = sFrontMovie;
                            }
                            else
                            {
                                sTargetMovie = Rear_FileName_Get(lsData);
                            }

                            if (this.Get_Start_Time(0, ref m_Hour, ref m_Minute, ref m_Second, sTargetMovie) != 0)
                            {
                                // A file whose name yields no time ends this pass without reading;
                                // fileIndex is not advanced.
                                continue;
                            }

                            timeDown(ref m_Hour, ref m_Minute, ref m_Second);

                            if (sTargetMovie != "")
                            {
                                UInt32 creation_time = 0;
                                UInt32 modification_time = 0;
                                Int64 recWidth = 0;
                                Int64 recHeight = 0;

                                ret = this.Mvhdr_get(sTargetMovie, ref creation_time, ref modification_time, ref m_Timescale, ref m_Duration, ref recWidth, ref recHeight);
                                if (ret != 0)
                                {
                                    m_Timescale = 0;
                                    m_Duration = 0;
                                }

                            }
                            else
                            {
                                m_Timescale = 0;
                                m_Duration = 0;
                            }

                            int offset = fileIndex * EDR_Const.GSENSOR_FIXED_COUNT + EDR_Const.SensorOffset;
                            // offset and the m_Hour clock come back advanced past this file's
                            // samples; the tail fill below starts from those values.
                            ret = GpsSensorData_Get(sTargetMovie, fileIndex, ref offset, ref m_Hour, ref m_Minute, ref m_Second);
                            if (ret == 0)
                            {
                                lsData.TimeScale = m_Timescale;
                                lsData.Duration = m_Duration;

                                if (fileIndex >= m_PlayLast_Index)
                                {
                                    // As in ExecuteStart, the 71 slots from the end of the written
                                    // data are filled with advancing times.
                                    GpsSensor_Clear(offset, offset + 70, m_Hour, m_Minute, m_Second);
                                    executeCount = 0;
                                    ret = 0;
                                    break;
                                }

                                // executeCount is decremented and fileIndex advanced so the next
                                // pass starts at the following file.
                                executeCount--;
                                fileIndex = GetNext_FileIndex(fileIndex);
                                continue;
                            }
                            else
                            {
                                // A failed read or a missing list entry stops all further passes.
                                executeCount = 0;
                                ret = 1;
                                break;
                            }
                        }
                        else
                        {
                            executeCount = 0;
                            ret = 1;
                            break;
                        }
                    }
                }
            }

            return ret;
        }
        //--------------------------------------------------------------
        //--------------------------------------------------------------
        //--------------------------------------------------------------
        private int GetNext_FileIndex(int FIndex)
        {
            // Moves one index forward but never past m_PlayLast_Index. With m_PlayLast_Index 5: 3
            // gives 4, 4 gives 5, and 5 stays 5.
            int ret_index = FIndex;

            if ((FIndex + 1) >= m_PlayLast_Index)
            {
                ret_index = m_PlayLast_Index;
            }
            else
            {
                ret_index++;
            }
            return ret_index;

        }
        //--------------------------------------------------------------
        private string FileName_Get(ListData ls)
        {
            // Returns "" for any state other than FrontRear and FrontOnly. Otherwise the file
            // name's first two characters are replaced with "F_" in the same folder, so "R_x.mp4"
            // gives "F_x.mp4".
            String head_string = "";

            if (ls.State == FileState.FrontRear)
            {
                head_string = "F_";
            }
            else if (ls.State == FileState.FrontOnly)
            {
                head_string = "F_";
            }
            else
            {
                return "";
            }

            return (Path.Combine(Path.GetDirectoryName(ls.FullFilePath), head_string + Path.GetFileName(ls.FullFilePath).Substring(2)));
        }
        //--------------------------------------------------------------
        private string Rear_FileName_Get(ListData ls)
        {
            // FrontOnly gives "". Every other state, including ones FileName_Get rejects, gives
            // the name with its first two characters replaced by "R_".
            String head_string = "";

            if (ls.State == FileState.FrontRear)
            {
                head_string = "R_";
            }
            else if (ls.State == FileState.FrontOnly)
            {
                head_string = "";
                return "";
            }
            else
            {
                head_string = "R_";
            }

            return (Path.Combine(Path.GetDirectoryName(ls.FullFilePath), head_string + Path.GetFileName(ls.FullFilePath).Substring(2)));
        }
        //--------------------------------------------------------------
        //--------------------------------------------------------------
        private ListData FileInfo_Get(int fileIndex)
        {
            // Returns null only above m_PlayLast_Index, so that index itself is a valid last
            // entry. Negative indexes are not checked here, which is why callers skip them.
            if (fileIndex > m_PlayLast_Index)
            {
                return null;
            }

            ListData lsData;
            SingletonClass Sing = SingletonClass.GetInstance();
            // Any m_PlaySelect other than Always or Impact reads the manual list.
            if (m_PlaySelect == VideoType.Always)
            {
                lsData = Sing.Always_Time_Video_Filtered[fileIndex];
            }
            else if (m_PlaySelect == VideoType.Impact)
            {
                lsData = Sing.Impact_Time_Video_Filtered[fileIndex];
            }
            else
            {
                lsData = Sing.Manual_Time_Video_Filtered[fileIndex];
            }

            return lsData;
        }
        //--------------------------------------------------------------
        public int Get_Start_Time(int ListIndex, ref int Hour, ref int Minute, ref int Second, string FileName)
        {
            // Reads two-digit hour, minute and second at character positions 25, 27 and 29 of the
            // bare file name. For example, characters 25 to 30 reading "134502" give 13:45:02. A
            // short or non-numeric name returns 1, and the outputs parsed before the failure stay
            // changed.
            int ret = 1;

            try
            {
                string fname = Path.GetFileName(FileName);

                string pickup_h = fname.Substring(0x19, 0x2);
                string pickup_m = fname.Substring(0x1B, 0x2);
                string pickup_s = fname.Substring(0x1D, 0x2);

                Hour = int.Parse(pickup_h);
                Minute = int.Parse(pickup_m);
                Second = int.Parse(pickup_s);


                ret = 0;
            }
            catch (System.Exception ex)
            {
            }

            return ret;
        }
        public void offset_time_fill(int offset, int Hour, int Minute, int Second)
        {

            int begin_h;
            int begin_m;
            int begin_s;

            begin_h = Hour;
            begin_m = Minute;
            begin_s = Second;

            // Fills slots offset-1 down to 0, giving the highest slot the given time and each
            // lower slot one second less, then marks each slot available. With offset 3 and
            // 10:00:00, slot 2 is "10:00:00", slot 1 "09:59:59" and slot 0 "09:59:58".
            for (uint i = 0; i < offset; i++)
            {
                    m_GPS_SENSOR_DATA.GPS[(offset - 1) - i].AxisX = string.Format("{0:00}", begin_h) + ":" +
                        string.Format("{0:00}", begin_m) + ":" + 
                        string.Format("{0:00}", begin_s);
                    timeDown(ref begin_h, ref begin_m, ref begin_s);


                m_GPS_SENSOR_DATA.Dataavailable[(offset - 1) - i] = true;

            }

        }

        //----------------
        public void GpsSensor_Clear(int start_index, int end_index, int Hour, int Minute, int Second)
        {
            int begin_h;
            int begin_m;
            int begin_s;

            begin_h = Hour;
            begin_m = Minute;
            begin_s = Second;

            // end_index -1 means a full reset of all 87000 slots, done the same way as the
            // constructor.
            if (end_index == -1)
            {
                for (int i = 0; i < 87000; i++)
                {
                    if ((i % 50) == 0)
                    {
                        DoEvents();
                    }
                    m_GPS_SENSOR_DATA.FileIndex[i] = 0;
                    m_GPS_SENSOR_DATA.MapOut[i] = false;
                    m_GPS_SENSOR_DATA.Dataavailable[i] = false;

                    m_GPS_SENSOR_DATA.GPS[i] = new GPSDATA();
                    m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.x = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.y = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.z = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Status = (char)0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Hour = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Minute = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Second = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.NSInd = (char)0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Latitude = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.EWInd = (char)0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Longitude = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Speed = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Angle = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Asltitude = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Year = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Month = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.Day = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.width = 0;
                    m_GPS_SENSOR_DATA.GPS[i].Rmc_Data.height = 0;
                    m_GPS_SENSOR_DATA.GPS[i].AxisX = "00:00:00";
                }



            }
            else
            {
                    // The range is inclusive, so (100, 170) covers 71 slots. Each slot has its
                    // sensor values zeroed and is marked available with labels counting up from
                    // the given time. For example, 12:00:59 gives 12:00:59 then 12:01:00. RMC
                    // values and FileIndex are left as they were.
                    for (int i = start_index; i < (end_index + 1); i++)
                    {
                        DoEvents();
                        m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.x = 0;
                        m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.y = 0;
                        m_GPS_SENSOR_DATA.GPS[i].Sensor_Data.z = 0;
                        m_GPS_SENSOR_DATA.Dataavailable[i] = true;
                        m_GPS_SENSOR_DATA.MapOut[i] = false;
                        m_GPS_SENSOR_DATA.GPS[i].AxisX = string.Format("{0:00}", begin_h) + ":" +
                            string.Format("{0:00}", begin_m) + ":" +
                            string.Format("{0:00}", begin_s);

                        timeUp(ref begin_h, ref begin_m, ref begin_s);
                    }
            }


        }
        //--------------------------------------------------------

        /// <summary>
        /// GPSDataを読み込みます
        /// 
        /// 返却値  0:成功、 1:失敗
        /// </summary>
        /// <param name="FilePath">GPSを読み込むファイルパス</param>
        /// <param name="index">読み込んだGPSデータの格納先インデックス、引数で渡すので処理後新しいindexになっている</param>
        /// <returns></returns>
        public int GpsSensorData_Get(string FilePath, int FileIndex, ref int index, ref int Hour, ref int Minute, ref int Second)
        {
            int size;
            // Returns 0 only when the sample marker is found and the entry loop runs; index, Hour,
            // Minute and Second then come back advanced. A thrown exception returns 1, and any
            // slots written before it keep their values.
            int ret = 1;

            uint width = 0;
            uint height = 0;

            // A start index at or beyond the 87000 slots is rejected before any file access.
            if (index >= 87000)
            {
                return ret;
            }

            try
            {
                if (File.Exists(FilePath))
                {
                    using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buf = new byte[18 * 1024];

                        UInt64 byte_offset = 0;

                        fs.Seek((Int64)byte_offset, SeekOrigin.Begin);
                        fs.Read(buf, 0, (18 * 1024));

                        // Walks the same two size words as Mvhdr_get but without its bounds
                        // checks, so an out-of-range offset throws and the method returns 1.
                        size = (int)read32_new(buf, 28);
                        byte_offset = byte_offset + 28 + ((uint)size);

                        size = (int)read32_new(buf, (int)byte_offset);
                        byte_offset = byte_offset + (uint)size;

                        fs.Seek((Int64)byte_offset, SeekOrigin.Begin);
                        fs.Read(buf, 0, 256);
                        size = (int)read32_new(buf, 0);

                        if (((read32_new(buf, 16) >> 24) != 1))
                        {
                            read32_new(buf, 20);
                            read32_new(buf, 24);
                            uint timescale = read32_new(buf, 28);
                            uint duration = read32_new(buf, 32);
                            // Only lowers the stored values, keeping the smaller of the previous
                            // and this file's. A zero m_Timescale therefore stays zero and leaves
                            // the sample count uncapped.
                            if (m_Timescale > timescale)
                            {
                                m_Timescale = timescale;
                            }

                            if (m_Duration > duration)
                            {
                                m_Duration = duration;
                            }

                            // The width and height offsets are built from the word at 8. A
                            // position past the 256 bytes just read throws, and the method returns
                            // 1.
                            uint moov_size = read32_new(buf, 8);

                            //gpsログ用
                            width = read32_new(buf, (int)(8 + moov_size + 90));
                            height = read32_new(buf, (int)(8 + moov_size + 94));
                        }

                        // Moves to the last 384 bytes of the box whose size was read at the start
                        // of the buffer; the sample index is searched for there.
                        byte_offset = byte_offset + (uint)(size - 384);

                        fs.Seek((Int64)byte_offset, SeekOrigin.Begin);
                        fs.Read(buf, 0, 384);

                        bool gpsInfoFlag = false;
                        int n = 0;
                        byte[] gpsdecode = new byte[] {0x67, 0x70, 0x73};
                        // Scans the first 368 positions for the three-byte gpsdecode marker. The
                        // count word sits 8 bytes after the marker and the entries start 12 bytes
                        // after it, which the n + 4 and n + 8 steps produce.
                        for (n = 0; n < (384 - 16); n++)
                        {
                            DoEvents();
                            byte[] bytes2 = buf.Skip(n).Take(3).ToArray();
                            if (gpsdecode.SequenceEqual(bytes2))
                            {
                                gpsInfoFlag = true;
                                break;
                            }
                            

                        }

                        n = n + 4;
                        if (gpsInfoFlag)
                        {
                            // Entry count; each entry is 8 bytes, and its first word is an
                            // absolute file position of one sample record.
                            int indexCount = (int)read32_new(buf, n + 4);

                            //"GPSlog"チャンクから、フレームレート分のGPSデータを読み取る
                            n = n + 8;

                            int sampleHour = Hour;
                            int sampleMinute = Minute;
                            int sampleSecond = Second;

                            // The entry count is capped to the whole seconds of video, duration /
                            // timescale. For example, 90000/1000 gives 90. A zero timescale (no
                            // header read) leaves the count uncapped.
                            int movietime = (int)System.Math.Floor((double)m_Duration / (double)m_Timescale);

                            if (m_Timescale != 0 && (movietime + 1) <= indexCount)
                            {
                                indexCount = movietime;
                            }

                            // All slots in the range are marked available with zero sensor values
                            // before parsing, so slots after an early stop still count as loaded.
                            for (int i = 0; i < indexCount; i++)
                            {
                                m_GPS_SENSOR_DATA.GPS[index + i].Sensor_Data.x = 0;
                                m_GPS_SENSOR_DATA.GPS[index + i].Sensor_Data.y = 0;
                                m_GPS_SENSOR_DATA.GPS[index + i].Sensor_Data.z = 0;
                                m_GPS_SENSOR_DATA.Dataavailable[index + i] = true;
                            }

                            byte[] getSensorBytes = new byte[0x400];
                            for (int i = 0; i < indexCount; i++)
                            {
                                DoEvents();

                                m_GPS_SENSOR_DATA.FileIndex[index + i] = FileIndex;
                                m_GPS_SENSOR_DATA.MapOut[index + i] = false;
                                int gIndx = (int)read32_new(buf, n + (i * 8));
                                fs.Seek(gIndx, SeekOrigin.Begin);
                                fs.Read(getSensorBytes, 0, 256);

                                // Byte 11, just past the seven-byte tag at 4 to 10, is cleared
                                // before the tag is compared.
                                getSensorBytes[11] = 0;

                                byte[] freeGPSdecode = new byte[] { 0x66, 0x72, 0x65, 0x65, 0x47, 0x50, 0x53 };
                                byte[] bytes2 = getSensorBytes.Skip(4).Take(7).ToArray();
                                // A record without the freeGPSdecode tag stops parsing, yet index
                                // still advances by the full indexCount and the method returns 0.
                                if (false == freeGPSdecode.SequenceEqual(bytes2))
                                {
                                    break;
                                }
                                //gsensor
                                int gSensorX = (int)read32_new(getSensorBytes, 56);
                                int gSensorY = (int)read32_new(getSensorBytes, 60);
                                int gSensorZ = (int)read32_new(getSensorBytes, 64);

                                //Endian Swap
                                gSensorX = (int)swap32((uint)gSensorX);
                                gSensorY = (int)swap32((uint)gSensorY);
                                gSensorZ = (int)swap32((uint)gSensorZ);

                                int rmcSize = (int)read32_new(getSensorBytes, 12);
                                rmcSize = (int)swap32((uint)rmcSize);

                                //Serize Check
                                if ((rmcSize + 12) >= 256)
                                {
                                    break;
                                }

                                // The 188 bytes from offset 68 are copied to unmanaged memory and
                                // marshalled into RMCINFO_struct; that struct's layout must match
                                // these bytes.
                                byte[] rmcBinary = getSensorBytes.Skip(68).Take(188).ToArray();
                                IntPtr structureObj = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * rmcBinary.Length);
                                Marshal.Copy(rmcBinary, 0, structureObj, rmcBinary.Length);

                                RMCINFO_struct rmcInfo = (RMCINFO_struct)Marshal.PtrToStructure(structureObj, typeof(RMCINFO_struct));
                                Marshal.FreeCoTaskMem(structureObj);

                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Status = rmcInfo.Status;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Hour = rmcInfo.Hour;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Minute = rmcInfo.Minute;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Second = rmcInfo.Second;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.NSInd = rmcInfo.NSInd;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Latitude = rmcInfo.Latitude;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.EWInd = rmcInfo.EWInd;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Longitude = rmcInfo.Longitude;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Speed = rmcInfo.Speed;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Angle = rmcInfo.Angle;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Asltitude = rmcInfo.Asltitude;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Year = rmcInfo.Year;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Month = rmcInfo.Month;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Day = rmcInfo.Day;

                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.width = (int)width;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.height = (int)height;

                                m_GPS_SENSOR_DATA.GPS[index + i].Sensor_Data.x = gSensorX;
                                m_GPS_SENSOR_DATA.GPS[index + i].Sensor_Data.y = gSensorY;
                                m_GPS_SENSOR_DATA.GPS[index + i].Sensor_Data.z = gSensorZ;

                                // The stored hour is the filename hour minus 9, wrapping below 0
                                // to hour + 15. For example, 03 becomes 18 and 09 becomes 0. The
                                // text label keeps the unshifted time.
                                if (sampleHour >= 9)
                                {
                                    m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Hour = sampleHour - 9;
                                }
                                else
                                {
                                    m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Hour = sampleHour + (24 - 9);
                                }
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Minute = sampleMinute;
                                m_GPS_SENSOR_DATA.GPS[index + i].Rmc_Data.Second = sampleSecond;

                                m_GPS_SENSOR_DATA.GPS[index + i].AxisX = string.Format("{0:00}", sampleHour) + ":" + 
                                    string.Format("{0:00}", sampleMinute) + ":" +
                                    string.Format("{0:00}", sampleSecond);


                                // The local sample clock sets this file's labels; the ref clock
                                // advances in step so the caller continues after the last sample.
                                timeUp(ref sampleHour, ref sampleMinute, ref sampleSecond);
                                timeUp(ref Hour, ref Minute, ref Second);

                            }

                            // Advances by the full count even after an early stop, so the next
                            // file or tail fill starts after the reserved range.
                            index = index + indexCount;
                            ret = 0;
                        }

                        fs.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
            }

            return ret;
        }
        /// <summary>
        /// Big-endian 32-bit read at index, so bytes 00 00 01 2C give 300. The caller must leave
        /// four bytes in range.
        /// </summary>
        private uint read32_new(byte[] Buffer, int index)
        {
            return (((uint)Buffer[index + 0]) << 24) | (((uint)Buffer[index + 1]) << 16) | (((uint)Buffer[index + 2]) << 8) | ((uint)Buffer[index + 3]);
        }
        /// <summary>
        /// Reverses the byte order, so 0x11223344 becomes 0x44332211.
        /// </summary>
        private uint swap32(uint value)
        {
            return ((value & 0x000000FF) << 24) |
                   ((value & 0x0000FF00) << 8) |
                   ((value & 0x00FF0000) >> 8) |
                   ((value & 0xFF000000) >> 24);
        }

        //－－－
        public void timeUp(ref int Hour, ref int Minute, ref int Second)
        {
                // Adds one second, carrying into minutes and hours. The hour is not wrapped, so
                // 23:59:59 becomes 24:00:00.
                Second = Second + 1;
                if (Second >= 60)
                {
                Second = Second - 60;
                    Minute = Minute + 1;
                }
                if (Minute >= 60)
                {
                    Minute = Minute - 60;
                Hour = Hour + 1;
            }
        }
        public void timeDown(ref int Hour, ref int Minute, ref int Second)
        {
            // Subtracts one second, borrowing from minutes and hours; 00:00:00 becomes 23:59:59.
            Second = Second - 1;
            if (Second < 0)
            {
                Second = 59;
                Minute = Minute - 1;
            }
            if (Minute < 0)
            {
                Minute = 59;
                Hour = Hour - 1;
            }
            if (Hour < 0)
            {
                // Below zero, the hour wraps to 23.
                Hour = 24 - 1;
            }

        }
        private void DoEvents()
        {

        }

    }
}
