/*
 * Where profiles are stored: local, USB, cloud or network.
 */
namespace Seltevik.App.ProfileServices
{
    public enum Storage
    {
        Local = 0,
        Usb = 1,
        Cloud = 2,
        Network = 3
    }
}
