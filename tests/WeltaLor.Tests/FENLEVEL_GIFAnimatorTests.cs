using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace WeltaLor.Tests
{
    public class FENLEVEL_GIFAnimatorTests
    {
        // Stored delays of the three frames; InitImage makes them 100, 90 (zero delay) and 200 ms.
        private static readonly ushort[] Delays = { 10, 0, 20 };
        private static readonly int[] Intervals = { 100, 90, 200 };

        /// <summary>
        /// A 1x1 animated GIF, one frame per delay. The NETSCAPE2.0 loop block makes libgdiplus
        /// count the frames in time, as for any animated GIF.
        /// </summary>
        private static Image MakeGif(ushort[] delays)
        {
            MemoryStream gif = new MemoryStream();
            gif.Write(new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', 1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255 }, 0, 19);
            gif.Write(new byte[] { 0x21, 0xFF, 11, (byte)'N', (byte)'E', (byte)'T', (byte)'S', (byte)'C', (byte)'A', (byte)'P', (byte)'E', (byte)'2', (byte)'.', (byte)'0', 3, 1, 0, 0, 0 }, 0, 19);
            foreach (ushort delay in delays)
            {
                // Graphic control block with the delay, then the frame: one pixel of colour 0.
                gif.Write(new byte[] { 0x21, 0xF9, 4, 0, (byte)delay, (byte)(delay >> 8), 0, 0 }, 0, 8);
                gif.Write(new byte[] { 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0 }, 0, 15);
            }
            gif.WriteByte(0x3B);
            gif.Position = 0;
            return Image.FromStream(gif);
        }

        [Fact]
        public void InitImage_ReadsEachFrameDelay()
        {
            FENLEVEL_GIFAnimator animator = new FENLEVEL_GIFAnimator();

            animator.InitImage(MakeGif(Delays));

            FieldInfo frameIntervals = typeof(FENLEVEL_GIFAnimator).GetField("frameIntervals", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(Intervals, (int[])frameIntervals.GetValue(animator));
        }

        [Fact]
        public void StartAnimate_PlaysTwiceThenRaisesAnimeCompletedOnce()
        {
            FENLEVEL_GIFAnimator animator = new FENLEVEL_GIFAnimator();
            animator.InitImage(MakeGif(Delays));
            int completed = 0;
            ManualResetEventSlim done = new ManualResetEventSlim();
            animator.AnimeCompleted += (s, e) =>
            {
                Interlocked.Increment(ref completed);
                done.Set();
            };
            Stopwatch watch = Stopwatch.StartNew();

            animator.StartAnimate();

            Assert.True(done.Wait(5000));
            // Two passes take twice the frames' intervals (780 ms); a third would reach 1170 ms.
            Assert.InRange(watch.ElapsedMilliseconds, 2 * 390 - 10, 3 * 390 - 1);
            Thread.Sleep(500);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void A_second_animator_leaves_the_first_ones_timer_running()
        {
            FENLEVEL_GIFAnimator first = new FENLEVEL_GIFAnimator();
            first.InitImage(MakeGif(Delays));
            ManualResetEventSlim done = new ManualResetEventSlim();
            first.AnimeCompleted += (s, e) => done.Set();
            first.StartAnimate();

            new FENLEVEL_GIFAnimator();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.True(done.Wait(5000));
            GC.KeepAlive(first);
        }
    }
}
