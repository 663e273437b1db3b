/*
 * Safety states: OK, EMO, or Failure, with OK as zero.
 */
namespace Seltevik.App.ViewModels
{
    public enum SafetyState
    {
        OK = 0,
        EMO = 1,
        Failure = 2
    }
}
