/*
 * Two axis groups, Wedge and Bend, for telling axes apart.
 */
namespace Seltevik.Simulation.Util
{
    public enum AxisGroupEnum
    { 
        Wedge,
        Bend
    }
}
