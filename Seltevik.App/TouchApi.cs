/*
 * Touch window flags are distinct bits, so they can be combined with OR.
 */
namespace Seltevik.App
{    
    public enum TouchWindowFlag : uint
    {
        FineTouch = 0x00000001,
        WantPalm = 0x00000002
    }
}
