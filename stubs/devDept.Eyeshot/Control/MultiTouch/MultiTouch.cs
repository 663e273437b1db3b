// Stand-in for Eyeshot's multi-touch types: the touch event arguments, the settings and the Win32 TOUCHINPUT record.
using System.Runtime.InteropServices;

namespace devDept.Eyeshot.Control.MultiTouch
{
    public class TouchEventArgs : EventArgs
    {
        public bool IsPrimaryContact { get; }
    }

    public class MultiTouchSettings
    {
        public bool UseWindowsMessages { get; set; }
    }
}

namespace devDept.Eyeshot.Control.MultiTouch.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TOUCHINPUT
    {
        public int x;
        public int y;
        public IntPtr hSource;
        public int dwID;
        public int dwFlags;
        public int dwMask;
        public int dwTime;
        public IntPtr dwExtraInfo;
        public int cxContact;
        public int cyContact;
    }
}
