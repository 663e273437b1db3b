using Seltevik.PLC.CLI;

namespace Seltevik.PLC.Data;

/// <summary>
/// Command as the PLC holds it: ID, magic number, state flags and the parameters by type.
/// </summary>
public class ST_Command : ICloneable
{
    public CommandID ID { get; set; }
    public uint Magic { get; set; }
    public bool Busy { get; set; }
    public bool Error { get; set; }
    public bool Execute { get; set; }

    public short[] iParam { get; set; } = new short[GlobalConfig.MAX_INT_PARAM];
    public double[] rParam { get; set; } = new double[GlobalConfig.MAX_REAL_PARAM];
    public bool[] bParam { get; set; } = new bool[GlobalConfig.MAX_BOOL_PARAM];

    /// <summary>
    /// Stores the values in order of their type: integers in iParam, reals in rParam, bools in bParam.
    /// Strings have no place in the PLC structure and are not stored.
    /// </summary>
    public void SetCustomParam(params object[] values)
    {
        // Each type has its own index, so a value's slot counts only earlier values of the same
        // type. Example: (1, 2.5, true, 3) gives iParam [1, 3], rParam [2.5], bParam [true]. Slots
        // not reached keep their earlier contents.
        int i = 0, r = 0, b = 0;
        foreach (object value in values)
        {
            switch (value)
            {
                case bool v:
                    bParam[b++] = v;
                    break;
                // Float and decimal become double; a decimal loses digits beyond double precision.
                case double or float or decimal:
                    rParam[r++] = Convert.ToDouble(value);
                    break;
                case string:
                    break;
                default:
                    // Any other type, including enums and null, goes here. Null stores 0, and
                    // values outside -32768..32767 throw OverflowException. More values of one
                    // type than the array holds throw IndexOutOfRangeException.
                    iParam[i++] = Convert.ToInt16(value);
                    break;
            }
        }
    }

    /// <summary>
    /// The parameter arrays are copied so the clone and the original don't share them.
    /// </summary>
    public object Clone()
    {
        ST_Command cmd = (ST_Command)MemberwiseClone();
        cmd.iParam = (short[])iParam.Clone();
        cmd.rParam = (double[])rParam.Clone();
        cmd.bParam = (bool[])bParam.Clone();
        return cmd;
    }

    public override string ToString()
    {
        return $"{ID} ({Magic}) Busy={Busy} Error={Error} Execute={Execute} i=[{string.Join(", ", iParam)}] r=[{string.Join(", ", rParam)}] b=[{string.Join(", ", bParam)}]";
    }
}
