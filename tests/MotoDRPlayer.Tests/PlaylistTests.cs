/*
 * Checks how clips are classed and marked broken, how a video group reports broken clips, and how
 * GPS and G-sensor records are spread into the process-wide GPS_SENSOR_DATA slots. WriteGpsMp4
 * extends WriteMp4's file with a big-endian table of record offsets inside the movie box, and
 * appends one 256-byte record per entry after it. ExecuteStart is fed through SingletonClass's
 * filtered Always list and gives each file its own block of slots. GpsSensorData_Get fills slots
 * from an index the caller passes and moves that index on.
 */
using System;
using System.IO;
using System.Linq;
using Moto_DR_Player;
using Xunit;

// GPS_SENSOR_DATA and SingletonClass are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotoDRPlayer.Tests
{
    public class PlaylistTests
    {
        /// <summary>
        /// BitConverter yields host byte order. Reversing it gives the big-endian order of the
        /// offset table on little-endian hosts, and unreversed values fill the records'
        /// little-endian fields.
        /// </summary>
        static void Put(byte[] b, int at, uint v, bool bigEndian)
        {
            byte[] v4 = BitConverter.GetBytes(v);
            if (bigEndian) Array.Reverse(v4);
            v4.CopyTo(b, at);
        }

        /// <summary>
        /// A clip of WriteMp4 whose movie box holds a "gps " index at its offset 296, pointing at
        /// 256-byte "freeGPS" records after the movie box: G-sensor x, y, z at 56, RMCINFO_struct at
        /// 68 (little-endian).
        /// </summary>
        static void WriteGpsMp4(string path, params (float lat, float lon, float speed, int gx)[] records)
        {
            // One second of duration per record, at a timescale of 1000.
            Mp4HeaderTests.WriteMp4(path, 1, 2, 1000, (uint)records.Length * 1000, 1920, 1080);
            byte[] file = File.ReadAllBytes(path);
            // The table at 52 + 296 = 348 lies inside the movie box, which ends at 564.
            const int moov = 52, gps = moov + 296;
            byte[] all = new byte[file.Length + records.Length * 256];
            file.CopyTo(all, 0);
            // The box size at gps is left zero; the record count follows at gps + 12 and the table
            // at gps + 16.
            System.Text.Encoding.ASCII.GetBytes("gps ").CopyTo(all, gps + 4);
            Put(all, gps + 12, (uint)records.Length, true);
            for (int i = 0; i < records.Length; i++)
            {
                // Records start where WriteMp4's 564-byte file ends: record 0 at 564, record 1 at
                // 820. Each table entry is 8 bytes, with the offset in its first four.
                int rec = file.Length + i * 256;
                Put(all, gps + 16 + i * 8, (uint)rec, true);
                System.Text.Encoding.ASCII.GetBytes("freeGPS").CopyTo(all, rec + 4);
                Put(all, rec + 12, 64, false);
                // A negative gx such as -64 is stored as its two's-complement uint and read back
                // as -64.
                Put(all, rec + 56, (uint)records[i].gx, false);
                Put(all, rec + 60, 2, false);
                Put(all, rec + 64, 3, false);
                BitConverter.GetBytes(records[i].lat).CopyTo(all, rec + 68 + 20);
                BitConverter.GetBytes(records[i].lon).CopyTo(all, rec + 68 + 28);
                BitConverter.GetBytes(records[i].speed).CopyTo(all, rec + 68 + 32);
            }
            File.WriteAllBytes(path, all);
        }

        static ListData Clip(string folder, string name, FileState state, VideoType type)
        {
            return new ListData { FullFilePath = Path.Combine(folder, "F_" + name + "_N.MP4"), FileName = name, State = state, Select = type };
        }

        [Fact]
        public void A_clip_is_of_the_kind_its_name_ends_in_and_broken_without_a_frame_size()
        {
            // The folder bears the normal folder's name, yet the _E suffix makes the clip an event
            // clip, so the kind follows the file name.
            string normal = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory().FullName, FolderParser.NORMAL_FOLDER_NAME)).FullName;
            var ok = new FolderParser.FileParseInfo { path = Mp4HeaderTests.WriteMp4(Path.Combine(normal, "F_20240101100000_20240101100500_E.MP4"), 1, 2, 1000, 60000, 1920, 1080), guess_FolderKind = FolderParser.FolderKind.NormalFolder };
            // Its 0 x 0 frame size is what the broken check catches.
            var broken = new FolderParser.FileParseInfo { path = Mp4HeaderTests.WriteMp4(Path.Combine(normal, "F_20240101100000_20240101100600_N.MP4"), 1, 2, 1000, 60000, 0, 0) };
            var cli = new GPS_Look_ahead_Class();

            ok.determineFolderKind();
            ok.determineBrokenFile(cli);
            broken.determineBrokenFile(cli);

            Assert.Equal(FolderParser.FolderKind.EventFolder, ok.real_FolderKind);
            Assert.False(ok.isBroken);
            Assert.Equal(1920, ok.recWidth);
            Assert.True(broken.isBroken);
        }

        /// <summary>
        /// Keeps, in call order, whether each broken-clip report named the front video.
        /// </summary>
        class GroupIF : VideoGroup.IVideoGroupIF
        {
            public System.Collections.Generic.List<bool> fronts = new System.Collections.Generic.List<bool>();
            public void VideoGroup_LoadDone(VideoGroup videoGroup) { }
            public void MergeFileBroken(ListData file, bool isFront) { fronts.Add(isFront); }
        }

        [Fact]
        public async System.Threading.Tasks.Task A_clip_failing_before_the_front_build_is_done_is_a_front_clip()
        {
            var groupIF = new GroupIF();
            var group = new VideoGroup { Front = new VideoData { IsFrontVideo = true }, Rear = new VideoData() };
            group.MergeVideo(groupIF);

            group.MergeFileBroken(new ListData());
            // Before LoadDone for the front video a broken clip counts as front, and after it as
            // rear.
            await group.LoadDone(group.Front);
            group.MergeFileBroken(new ListData());

            Assert.Equal(new[] { true, false }, groupIF.fronts);
        }

        [Fact]
        public void ExecuteStart_reads_each_files_gps_and_g_sensor_records_from_its_slot()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The first file holds two records, the second holds one.
            WriteGpsMp4(Path.Combine(folder, "F_20240101100000_20240101100500_N.MP4"), (3541.2f, 13945.5f, 40f, 128), (3541.3f, 13945.6f, 41f, -64));
            WriteGpsMp4(Path.Combine(folder, "F_20240101100000_20240101100600_N.MP4"), (3542.0f, 13946.0f, 30f, 256));
            SingletonClass pS = SingletonClass.GetInstance();
            pS.Always_Time_Video_Filtered.Clear();
            pS.Always_Time_Video_Filtered.Add(Clip(folder, "20240101100000_20240101100500", FileState.FrontOnly, VideoType.Always));
            pS.Always_Time_Video_Filtered.Add(Clip(folder, "20240101100000_20240101100600", FileState.Booth, VideoType.Always));
            GPS_Look_ahead_Class gps = new GPS_Look_ahead_Class { m_PlaySelect = VideoType.Always, m_PlayLast_Index = 1 };

            Assert.Equal(0, gps.ExecuteStart(true, 0));

            GPS_SENSOR_DATA data = GPS_SENSOR_DATA.GetInstance();
            // File 0's second record lands in slot 71 and slot 72 stays empty, as the file holds
            // only two records.
            Assert.Equal(3541.3f, data.GPS[71].Rmc_Data.Latitude);
            Assert.Equal(13945.6f, data.GPS[71].Rmc_Data.Longitude);
            Assert.Equal(41f, data.GPS[71].Rmc_Data.Speed);
            Assert.Equal(-64, data.GPS[71].Sensor_Data.x);
            Assert.Equal(3, data.GPS[71].Sensor_Data.z);
            Assert.False(data.Dataavailable[72]);
            // File 1 starts at slot 1 * 45 + 70.
            Assert.Equal(3542.0f, data.GPS[115].Rmc_Data.Latitude);
            Assert.Equal(256, data.GPS[115].Sensor_Data.x);
            // FileIndex ties the slot to file 1 of the list.
            Assert.Equal(1, data.FileIndex[115]);
        }

        [Fact]
        public void GpsSensorData_Get_loads_every_record_with_no_header_read_and_shifts_hour_nine_to_zero()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "F_20240101090000_20240101090500_N.MP4");
            WriteGpsMp4(path, (3541.2f, 13945.5f, 40f, 128), (3541.3f, 13945.6f, 41f, -64));
            GPS_Look_ahead_Class gps = new GPS_Look_ahead_Class();
            // index is the first slot to fill and comes back one past the last slot filled: 200 +
            // 2 records = 202.
            int index = 200, hour = 9, minute = 0, second = 0;

            Assert.Equal(0, gps.GpsSensorData_Get(path, 0, ref index, ref hour, ref minute, ref second));

            Assert.Equal(202, index);
            Assert.Equal(3541.3f, GPS_SENSOR_DATA.GetInstance().GPS[201].Rmc_Data.Latitude);
            // Slot 200 gets hour 0 though the file name and the hour passed in both say 9.
            Assert.Equal(0, GPS_SENSOR_DATA.GetInstance().GPS[200].Rmc_Data.Hour);
        }
    }
}
