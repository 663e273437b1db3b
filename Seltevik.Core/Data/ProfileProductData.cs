/*
 * Holds the parameters of one profile product: name, material, thickness, colour side, bend
 * radius, quantity, gluing flag and length. It stores them as XML attributes on a single element.
 * WriteXml emits each property as an attribute, and ReadXml parses the same attribute names back.
 * The two sets of names and parse types must stay in step.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Seltevik.Core.Data
{
    [Serializable]
    public class ProfileProductData :IXmlSerializable
    {
        public string Name { get; set; }
        public double Thickness { get; set; }
        public string MaterialName { get; set; }
        public ColorSide Color { get; set; }
        public double BendRadius {get; set; }

        public int Quantity { get; set; } 
        public bool StickTogether { get; set; }

        public double Length { get; set; }
        public double TotalLength
        {
            get
            {
                // Falls back to the single length when Quantity is zero or negative. For example,
                // Quantity 3 and Length 2000 give 6000, while Quantity 0 gives 2000.
                return (Quantity > 0) ? Quantity * Length : Length;
            }
        }

        public ProfileProductData()
        {
            Name = "default";
            MaterialName = "";
            Thickness = 0.6;
            BendRadius = 2;
            // Starting Quantity at 1 makes TotalLength equal Length. Color keeps its enum default.
            Quantity = 1;
            StickTogether = false;
            Length = 0;
        }


        #region "IXmlSerializable"

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            Name = reader.GetAttribute(nameof(Name));
            // A missing attribute makes GetAttribute return null, so Parse throws. Numbers are
            // parsed with the current culture, matching the ToString calls in WriteXml.
            Thickness = double.Parse(reader.GetAttribute(nameof(Thickness)));
            MaterialName = reader.GetAttribute(nameof(MaterialName));
            Color = (ColorSide)Enum.Parse(typeof(ColorSide), reader.GetAttribute(nameof(Color)));
            BendRadius = double.Parse(reader.GetAttribute(nameof(BendRadius)));
            Quantity = int.Parse(reader.GetAttribute(nameof(Quantity)));
            StickTogether = bool.Parse(reader.GetAttribute(nameof(StickTogether)));
            Length = double.Parse(reader.GetAttribute(nameof(Length)));
            // Skip moves the reader past this element and any children, leaving it where the
            // enclosing deserializer expects.
            reader.Skip();
        }
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString(nameof(Name), Name);
            writer.WriteAttributeString(nameof(Thickness), Thickness.ToString());
            writer.WriteAttributeString(nameof(MaterialName), MaterialName);
            writer.WriteAttributeString(nameof(Color), Color.ToString());
            writer.WriteAttributeString(nameof(BendRadius), BendRadius.ToString());
            writer.WriteAttributeString(nameof(Quantity), Quantity.ToString());
            writer.WriteAttributeString(nameof(StickTogether), StickTogether.ToString());
            writer.WriteAttributeString(nameof(Length), Length.ToString());
        }
        #endregion
    }
}
