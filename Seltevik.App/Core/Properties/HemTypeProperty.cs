/*
 * Sequence step value pairing an arc type with a distance; ToString joins them with a colon and
 * shows the distance rounded to one decimal.
 */
namespace Seltevik.App.Core.Properties
{
    public class HemTypeProperty : SequenceStepPropertyValue
    {                
        public double Distance { get; set; }
        public ArcType ArcType { get; set; }
        public HemTypeProperty(ArcType t, double d)
        {
            ArcType = t;
            Distance = d;
        }

        public override string ToString()
        {
            // Example: HemOpen with 2.46 gives "HemOpen:2.5".
            return $"{ArcType}:{Distance:0.0}";
        }
    }
}
