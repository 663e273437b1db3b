// Stand-in for Eyeshot's Win32 touch-window flags (the values of RegisterTouchWindow's ulFlags).
namespace devDept.Eyeshot.Control.MultiTouch.Interop
{
    [Flags]
    public enum TouchWindowFlag : uint
    {
        FineTouch = 0x1,
        WantPalm = 0x2
    }
}
