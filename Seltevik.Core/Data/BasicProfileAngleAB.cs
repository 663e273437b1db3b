/*
 * Extends the profile angle with two further numbers, A and B, stored as XML attributes alongside
 * Name and Value.
 */
using Seltevik.Core.Util;
using System.Xml;

namespace Seltevik.Core.Data
{
    public class BasicProfileAngleAB : BasicProfileAngle
    {
        private double _a;
        private double _b;

        public BasicProfileAngleAB()
        {
            _a = 0;
            _b = 0;
            _angle = 0;
        }
        public static BasicProfileAngleAB FromA(BasicProfileAngle profileAngle, double a)
        {
            return new BasicProfileAngleAB();
        }

        public static BasicProfileAngleAB FromB(BasicProfileAngle profileAngle, double a)
        {
            return new BasicProfileAngleAB();
        }

        public static BasicProfileAngleAB FromA(double angle, double a)
        {
            return new BasicProfileAngleAB();
        }

        public static BasicProfileAngleAB FromB(double angle, double a)
        {
            return new BasicProfileAngleAB();
        }
        /// <summary>
        /// Reads the base attributes first, then A and B. Both must be present, since double.Parse
        /// throws on a missing attribute.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            base.ReadXml(reader);
            _a = double.Parse(reader.GetAttribute("A"));
            _b = double.Parse(reader.GetAttribute("B"));
        }

        /// <summary>
        /// Writes A and B after the base Name and Value, on the same element.
        /// </summary>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteAttributeString("A", _a.ToString());
            writer.WriteAttributeString("B", _b.ToString());
        }
    }

}
