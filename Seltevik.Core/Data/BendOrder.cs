/*
 * One bending step: a step number, Rotate and TurnOver flags, and its own angle object carrying
 * the key and the target value. It is stored as an element with these attributes and a single
 * nested angle element.
 */
using System.Xml.Serialization;
using System.Xml;
namespace Seltevik.Core.Data
{
    public class BendOrder : IXmlSerializable
    {
        public bool Rotate { get; set; }
        public bool TurnOver { get; set; }
        public uint Step { get; set; }
        public BasicProfileAngle Angle { get; set; }
        public BendOrder(uint step, BasicProfileAngle angle)
        {
            Step = step;            
            Angle = angle;
            Rotate = false;
            TurnOver = false;
        }
        /// <summary>
        /// Used when loading, where ReadXml fills in every property.
        /// </summary>
        internal BendOrder()
        {

        }
        #region "IXmlSerializable"
        public override string ToString()
        {
            return $"{Step}:{Angle}";
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Starts on the BendOrder element and reads its attributes. It moves to the child and
        /// loads it only if that is a BasicProfileAngle, then moves once more, onto the closing
        /// BendOrder tag, leaving the caller's next Read to step past it. This relies on the child
        /// being a single empty element, as WriteXml produces.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            Step = uint.Parse(reader.GetAttribute("Step"));
            Rotate = bool.Parse(reader.GetAttribute("Rotate"));
            TurnOver = bool.Parse(reader.GetAttribute("TurnOver"));
            reader.Read();
            //| <BasicProfileAngle Name = "b" Value="34" />
            if (reader.Name == nameof(BasicProfileAngle))
            {
                BasicProfileAngle a = new BasicProfileAngle();
                a.ReadXml(reader);
                this.Angle = a;
            }           
            reader.Read();
        }


        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Step", Step.ToString());
            writer.WriteAttributeString("Rotate", Rotate.ToString());
            writer.WriteAttributeString("TurnOver", TurnOver.ToString());
            // The child element is named after the angle's runtime type.
            writer.WriteStartElement(Angle.GetType().Name.ToString());
            Angle.WriteXml(writer);
            writer.WriteEndElement();

        }
        #endregion
    }
}
