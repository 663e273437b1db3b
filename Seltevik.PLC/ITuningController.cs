/*
 * Pairs a setter and a getter for the emboss overbend, which is held as a double.
 */
namespace Seltevik.PLC;

public interface ITuningController
{
    void EmbossSetOverbend(double val);
    double EmbossGetOverbend();
}
