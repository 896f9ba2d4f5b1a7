/*
 * Plays a GIF a set number of times on this control, driven by a Windows timer-queue timer instead
 * of a WinForms timer. InitImage reads each frame's delay into frameIntervals and shows the first
 * frame, so it must run before StartAnimate, which reads those delays to arm the timer. Each tick
 * runs UpdateFrame on a pool thread, which selects the next frame, invalidates the control and
 * re-arms the timer with that frame's delay. After the second full pass the image is disposed, the
 * timer deleted and AnimeCompleted raised. The static locker guards the image shared by the
 * callback, OnPaint and DisposeAnime.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WeltaLor
{
    public partial class FENLEVEL_GIFAnimator : UserControl
    {
        private Image gif;
        private int[] frameIntervals;
        private int currentFrame;
        private int loop;
        private IntPtr timerPtr;
        private static object locker = new object();
        public WaitOrTimerDelegate UpdateFn;

        public delegate void WaitOrTimerDelegate(IntPtr lpParameter, bool TimerOrWaitFired);
        public enum ExecuteFlags : int
        {
            WT_EXECUTEINIOTHREAD = 0x00000001
        }

        public event EventHandler AnimeCompleted;

        [DllImport("kernel32.dll")]
        static extern bool CreateTimerQueueTimer(out IntPtr phNewTimer, IntPtr TimerQueue, WaitOrTimerDelegate Callback, IntPtr Parameter, uint DueTime, uint Period, uint Flags);
        [DllImport("kernel32.dll")]
        static extern bool ChangeTimerQueueTimer(IntPtr TimerQueue, IntPtr Timer, uint DueTime, uint Period);
        [DllImport("kernel32.dll")]
        static extern bool DeleteTimerQueueTimer(IntPtr TimerQueue, IntPtr Timer, IntPtr CompletionEvent);

        public FENLEVEL_GIFAnimator()
        {
            InitializeComponent();
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Held in a field so the garbage collector keeps the delegate alive while native code
            // holds it as a callback.
            UpdateFn = new WaitOrTimerDelegate(UpdateFrame);
        }

        public void StartAnimate()
        {
            currentFrame = 0;
            loop = 0;
            // The first tick fires after frame 0's delay; the 100000 ms period only matters if a
            // tick fails to re-arm, since each callback reschedules itself.
            CreateTimerQueueTimer(out timerPtr, IntPtr.Zero, UpdateFn, IntPtr.Zero, (uint)frameIntervals[currentFrame], 100000, (uint)ExecuteFlags.WT_EXECUTEINIOTHREAD);
        }

        public void CleanUp()
        {
            // Deleting the timer and nulling frameIntervals together stop any further re-arming in
            // UpdateFrame.
            DeleteTimerQueueTimer(IntPtr.Zero, timerPtr, IntPtr.Zero);
            frameIntervals = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void InitImage(Image img)
        {
            gif = img;
            frameCount = gif.GetFrameCount(FrameDimension.Time);
            int PropertyTagFrameDelay = 0x5100;
            PropertyItem item = gif.GetPropertyItem(PropertyTagFrameDelay);
            // libgdiplus (Mono) gives only the active frame's delay, so each frame is then
            // selected in turn to read its own.
            bool perFrame = item.Value.Length < frameCount * 4;
            frameIntervals = new int[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                if (perFrame)
                {
                    gif.SelectActiveFrame(FrameDimension.Time, i);
                    item = gif.GetPropertyItem(PropertyTagFrameDelay);
                }
                // Delays are stored as 4-byte values in hundredths of a second, one per frame; each
                // is multiplied by 10 to get timer milliseconds, so a stored 10 gives 100.
                frameIntervals[i] = BitConverter.ToInt32(item.Value, perFrame ? 0 : i * 4) * 10;
                if (frameIntervals[i] == 0)
                {
                    // A frame with no stored delay still stays on screen for 90 ms instead of
                    // being replaced at once.
                    frameIntervals[i] = 90;
                }
            }
            ShowFrame();
        }

        /// <summary>
        /// Stays -1 until InitImage sets it.
        /// </summary>
        private int frameCount = -1;

        private void ShowFrame()
        {
            if (gif == null) return;
            lock (locker)
            {
                // Checked again inside the lock because a dispose can null the image between the
                // first check and taking the lock.
                if (gif == null) return;
                try
                {
                    gif.SelectActiveFrame(FrameDimension.Time, currentFrame);
                }
                catch (Exception)
                {
                    return;
                }
            }
            // Invalidate is outside the lock; OnPaint takes the lock itself to draw the selected
            // frame.
            Invalidate();
        }

        public void DisposeAnime()
        {
            try
            {
                lock (locker)
                {
                    gif.Dispose();
                    gif = null;
                    CleanUp();
                }
                // Raised outside the lock, after cleanup, so handlers see the image already gone.
                AnimeCompleted?.Invoke(this, null);
            }
            catch (Exception)
            {
            }
        }

        private void UpdateFrame(IntPtr lpParam, bool timerOrWaitFired)
        {
            try
            {
                // With 3 frames the index runs 0, 1, 2, 0; each return to 0 counts one finished
                // pass.
                currentFrame = (currentFrame + 1) % frameCount;
                if (currentFrame == 0)
                {
                    ++loop;
                    // Two passes: the wrap after the first pass gives loop 1, the wrap after the
                    // second gives 2.
                    if (loop == 2)
                    {
                        lock (locker)
                        {
                            gif.Dispose();
                            gif = null;
                            CleanUp();
                        }
                        AnimeCompleted?.Invoke(this, null);
                        return;
                    }
                }
                ShowFrame();
                // CleanUp may have nulled the intervals meanwhile, so the timer is then left
                // unarmed.
                if (frameIntervals == null) return;
                ChangeTimerQueueTimer(IntPtr.Zero, timerPtr, (uint)frameIntervals[currentFrame], 100000);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Rescheduled all the same, so one failed frame does not stop the animation.
                int[] intervals = frameIntervals;
                if (intervals != null) ChangeTimerQueueTimer(IntPtr.Zero, timerPtr, (uint)intervals[currentFrame], 100000);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (locker)
            {
                if (gif != null)
                {
                    // Draws the active frame stretched to fill the whole client area.
                    e.Graphics.DrawImage(gif, ClientRectangle);
                }
            }
            base.OnPaint(e);
        }
    }
}
