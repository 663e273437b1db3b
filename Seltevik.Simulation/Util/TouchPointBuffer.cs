/*
 * Collects touch coordinates in a fixed-size ring buffer and turns contact changes into TouchEvent
 * notifications. Resize is called when the number of contacts changes: it stamps down or up times,
 * and a resize to 0 fires a final event and resets the state so the next event counts as first.
 * AddPoint stores points and fires throttled events while contacts are held. All timing uses
 * Environment.TickCount masked to non-negative values.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace Seltevik.Simulation.Util
{
    public class TouchPointEventArgs : EventArgs
    {
        public bool IsFirst { get; private set; }
        public bool IsClick { get; private set; }
        public TouchPointEventArgs(bool isFirst, bool isClick)
        {
            IsFirst = isFirst;
            IsClick = isClick;
        }
    }
    public class TouchPointBuffer
    {
        /// <summary>
        /// Next slot AddPoint writes; wraps to 0 at the end of the buffer.
        /// </summary>
        private int idx;
        private int lastEvent;
        private int lastUpdate;
        /// <summary>
        /// Stays -1 until the first event after a release, then holds the buffer size at that time.
        /// </summary>
        private int pointLen;
        /// <summary>
        /// Counts Resize calls that arrive less than 50 ms after the previous update.
        /// </summary>
        private int downCount;
        private int tDown;
        private int tUp;
        private bool bIsClick;
        private System.Drawing.Point[] _points;
        public System.Drawing.Point[] Points { get => _points; private set => _points = value; }

        public event EventHandler<TouchPointEventArgs> TouchEvent;
        private Thread thread;
        private bool run;
        private System.Drawing.Point _lastPoint;

        public System.Drawing.Point LastPoint
        {
            get => _lastPoint;
            private set => _lastPoint = value;
        }

        protected virtual void OnTouchEvent(TouchPointEventArgs e)
        {
            TouchEvent?.Invoke(this, e);
        }

        public TouchPointBuffer(int size)
        {
            run = true;
            thread = new Thread(DoWork);
            Points = new System.Drawing.Point[size];
            idx = 0;
            pointLen = -1;
            downCount = 0;
        }
        public void Dispose()
        {
            run = false;
        }
        private void DoWork()
        {
            while (run)
            {
                Thread.Sleep(10);
            }
        }

        public void Resize(int size)
        {
            // Growing the buffer records a down time; shrinking it or keeping its size records an
            // up time.
            int curTick = lastEvent = ( Environment.TickCount & int.MaxValue );
            if (size > Points.Length)
                tDown = curTick;
            else
                tUp = curTick;

            Points = new System.Drawing.Point[size];
            idx = 0;
            bIsClick = false;
            // A click is a release to zero contacts within 200 ms of the last growth, e.g. down at
            // 1000 and up at 1150. The flag is cleared on every other Resize.
            if (tUp >= tDown && tUp-tDown < 200 && size == 0)
                bIsClick = true;

            if (curTick - lastUpdate < 50)
                downCount++;
            else
                downCount = 0;
            lastUpdate = curTick;
             

            Debug.WriteLine(downCount);
            if (downCount == 4)
            {
                Debug.WriteLine("Double click");
            }

            // The release event reports IsFirst true only if no event had fired since the previous
            // release.
            if (size == 0)
            {
                FireTouchEvent();
                pointLen = -1;
            }
            
        }

        public void AddPoint(System.Drawing.Point p)
        {
            int tick = (Environment.TickCount & int.MaxValue);
            LastPoint = p;

            if (Points.Length > 0)
            {
                Points[idx] = p;
                idx++;
                if (idx >= Points.Length)
                    idx = 0;
                // Throttled: more than 200 ms must have passed since the last Resize and more than
                // 100 ms since the last update.
                if (tick - lastEvent > 200 && tick - lastUpdate > 100)
                {
                    // The first event records pointLen; later ones require the same buffer size.
                    if (pointLen == -1 || pointLen == Points.Length)
                    {
                        FireTouchEvent();
                        if (pointLen == -1)
                            pointLen = Points.Length;
                        lastUpdate = tick;
                    }
                }
            }
                
            
        }

        private void FireTouchEvent()
        {
            OnTouchEvent(new TouchPointEventArgs(pointLen == -1,bIsClick));
        }

        public override string ToString()
        {
            string p = "";
            // Two points give their distance with one decimal, e.g. (0,0) and (3,4) give 5.0;
            // otherwise each point is listed.
            if (Points.Length == 2)
            {
                double dx = Points[0].X - Points[1].X;
                double dy = Points[0].Y - Points[1].Y;
                return Math.Sqrt(Math.Pow(dx,2) + Math.Pow(dy,2)).ToString("F1");
            }

            for (int i = 0; i < Points.Length; i++)
            {
                p += string.Format("P{0}: {1}/{2}  ", i + 1, Points[i].X,Points[i].Y);
            }

            return p;
        }

    }




}
