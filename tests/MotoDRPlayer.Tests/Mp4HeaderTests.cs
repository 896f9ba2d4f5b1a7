/*
 * Writes a minimal MP4 file byte by byte and checks that Mvhdr_get reads the movie times,
 * timescale, duration and frame size back from it. The playlist tests reuse WriteMp4 and rely on
 * its fixed layout: boxes of 28, 8 and 16 bytes put the 512-byte movie box at byte 52, for a
 * 564-byte file.
 */
using System;
using System.IO;
using Moto_DR_Player;
using Xunit;

namespace MotoDRPlayer.Tests
{
    public class Mp4HeaderTests
    {
        /// <summary>
        /// The size counts the 8-byte header itself, so a box with no content has size 8.
        /// </summary>
        static void Box(BinaryWriter w, int size, string type)
        {
            w.Write(BigEndian((uint)size));
            w.Write(System.Text.Encoding.ASCII.GetBytes(type));
        }

        /// <summary>
        /// MP4 integers are stored most significant byte first, so 0x01020304 becomes 01 02 03 04.
        /// </summary>
        static byte[] BigEndian(uint v)
        {
            return new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        /// <summary>
        /// ftyp (28 bytes), free, mdat, then moov with mvhd and a trak whose tkhd holds the size.
        /// </summary>
        internal static string WriteMp4(string path, uint created, uint modified, uint timescale, uint duration, int width, int height)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                Box(w, 28, "ftyp");
                w.Write(new byte[20]);
                Box(w, 8, "free");
                Box(w, 16, "mdat");
                w.Write(new byte[8]);
                // Bytes of the movie box that are not set below stay zero.
                var moov = new byte[512];
                Array.Copy(BigEndian(512), 0, moov, 0, 4);
                System.Text.Encoding.ASCII.GetBytes("moovmvhd").CopyTo(moov, 4);
                Array.Copy(BigEndian(108), 0, moov, 8, 4);
                Array.Copy(BigEndian(created), 0, moov, 20, 4);
                Array.Copy(BigEndian(modified), 0, moov, 24, 4);
                Array.Copy(BigEndian(timescale), 0, moov, 28, 4);
                Array.Copy(BigEndian(duration), 0, moov, 32, 4);
                System.Text.Encoding.ASCII.GetBytes("trak").CopyTo(moov, 120);
                System.Text.Encoding.ASCII.GetBytes("tkhd").CopyTo(moov, 128);
                // Frame sizes are 16.16 fixed point at tkhd offsets 84 and 88, here 124 + 84 = 208
                // and 212, so 1920 is written as 1920 << 16 = 125829120.
                Array.Copy(BigEndian((uint)width << 16), 0, moov, 208, 4);
                Array.Copy(BigEndian((uint)height << 16), 0, moov, 212, 4);
                w.Write(moov);
            }
            return path;
        }

        [Fact]
        public void Mvhdr_get_reads_times_and_frame_size_from_the_movie_header()
        {
            // Timescale 1000 with duration 60000 describes a 60-second clip.
            string path = WriteMp4(Path.GetTempFileName(), 3700000000, 3700000060, 1000, 60000, 1920, 1080);
            uint created = 0, modified = 0, timescale = 0, duration = 0;
            long width = 0, height = 0;

            int ret = new GPS_Look_ahead_Class().Mvhdr_get(path, ref created, ref modified, ref timescale, ref duration, ref width, ref height);

            Assert.Equal(0, ret);
            Assert.Equal(3700000000u, created);
            Assert.Equal(3700000060u, modified);
            Assert.Equal(1000u, timescale);
            Assert.Equal(60000u, duration);
            Assert.Equal(1920, width);
            Assert.Equal(1080, height);
            File.Delete(path);
        }
    }
}
