/*
 * Which buttons a dialog shows: none, one, or a pair.
 */
namespace Seltevik.App.Core
{
    public enum DialogButtonsType
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Close = 3,
        OkCancel = 4,
        YesNo = 5
    }
}
