/*
 * Sets and reads the emboss overbend on the PLC. The setter writes at once, and the getter calls
 * Read before returning Data, so each call fetches the value from the PLC.
 */
namespace Seltevik.PLC;

public class TuningController : ITuningController
{
    private readonly PlcObject<double> _embossOverbend;

    public TuningController()
    {
        _embossOverbend = new PlcObject<double>("global.Tuning.EmbossOverbend");
    }

    public void EmbossSetOverbend(double val)
    {
        _embossOverbend.Data = val;
        _embossOverbend.Write();
    }

    public double EmbossGetOverbend()
    {
        _embossOverbend.Read();
        return _embossOverbend.Data;
    }
}
