/*
 * Whether the PLC is online or offline; Online is zero.
 */
namespace Seltevik.App.ViewModels
{
    public enum PlcState
    {
        Online = 0,
        Offline = 1
    }
}
