using System.Globalization;

namespace Seltevik.App.Core.Properties
{
    // a value of a BowProperty stored per bow in BendSetup.CustomProperties
    public class BowPropertyValue
    {
    }

    public class BowPropertyDoubleValue : BowPropertyValue
    {
        public double Value { get; set; }

        public BowPropertyDoubleValue(double value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString("0.000", CultureInfo.InvariantCulture);
        }
    }

    public class BowPropertyBooleanValue : BowPropertyValue
    {
        public bool Value { get; set; }

        public BowPropertyBooleanValue(bool value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
