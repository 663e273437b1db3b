/*
 * Two cheek sides, Lower and Upper, for selecting a side.
 */
namespace Seltevik.Simulation.Util
{
    public enum CheekEnum
    {
        Lower,
        Upper
    }
}
