/*
 * Holds one angle between two edges, keyed by an identifier of the form "(a,b)", and reads and
 * writes it as Name and Value XML attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace Seltevik.Core.Data
{
    public class BasicProfileAngle : BasicProfileItem, IXmlSerializable
    {
        protected double _angle;

        public override double Value
        {
            get => _angle; 
            protected set => _angle = value; 
        }

        public BasicProfileAngle()
        {
            _angle = 0;
        }
        public BasicProfileAngle(double angle)
        {
            _angle = angle;
        }
        /// <summary>
        /// Strips the brackets and takes the first identifier: "(a,b)" gives "a".
        /// </summary>
        public string Edge1()
        {
            string id = Identifier.Replace("(", "").Replace(")", "");
            return id.Split(',')[0];
        }

        /// <summary>
        /// Takes the second identifier: "(a,b)" gives "b". A key without a comma throws, because
        /// the split yields one part.
        /// </summary>
        public string Edge2()
        {
            string id = Identifier.Replace("(", "").Replace(")", "");
            return id.Split(',')[1];
        }
        /// <summary>
        /// E.g. "w(a,b)=90" for 90 degrees, with the value rounded to three decimals.
        /// </summary>
        public override string ToString()
        {
            return $"w{Identifier}={Math.Round(Value, 3)}";
        }

        #region "IXmlSerializable"
        /// <summary>
        /// Lets code in this assembly change the value, since the Value setter is protected.
        /// </summary>
        internal virtual void SetAngle(double angle)
        {
            Value = angle;
        }
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            Identifier = reader.GetAttribute("Name");
            Value = double.Parse(reader.GetAttribute("Value"));
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Identifier);
            writer.WriteAttributeString("Value", Value.ToString());
        }
        #endregion
    }
}
