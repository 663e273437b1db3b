/*
 * Holds one straight edge: its length, how each end's dimension is referenced, and the start
 * point, end point and direction that the owning profile computes in Regen and hands over as
 * EdgeData. Until then the geometric properties report positive infinity. XML holds only the
 * identifier, length and dimension references, so geometry must be recomputed after loading or
 * cloning.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Seltevik.Core.Util;
namespace Seltevik.Core.Data
{
    public class BasicProfileEdge : BasicProfileItem, IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Null until the profile lays out its edges; Clone resets it to null.
        /// </summary>
        private EdgeData _edgeData;
        private double _length;
        public DimReference DimStartPoint { get; set; }
        public DimReference DimEndPoint { get; set; }

        public override double Value
        {
            get => _length;
            protected set => _length = value;
        }
        /// <summary>
        /// Positive infinity in both coordinates means no layout has run yet.
        /// </summary>
        public PointD P1
        {
            get
            {
                if (_edgeData != null)
                    return _edgeData._p1;
                else
                    return new PointD(double.PositiveInfinity, double.PositiveInfinity);
            }
        }
        public PointD P2
        {
            get
            {
                if (_edgeData != null)
                    return _edgeData._p2;
                else
                    return new PointD(double.PositiveInfinity, double.PositiveInfinity);
            }
        }
                
        /// <summary>
        /// Absolute direction in degrees set during layout, or positive infinity before it.
        /// </summary>
        public double Angle
        {
            get
            {
                if (_edgeData != null)
                    return _edgeData.angle;
                else
                    return double.PositiveInfinity;
            }
        }
        public BasicProfileEdge()
        {
            DimStartPoint = DimReference.Outer;
            DimEndPoint = DimReference.Outer;
            _length = 0;
        }
        public BasicProfileEdge(double length)
        {
            DimStartPoint = DimReference.Outer;
            DimEndPoint = DimReference.Outer;
            _length = length;
        }

        /// <summary>
        /// Moves both stored points; needs layout data to be present.
        /// </summary>
        internal void Offset(double dx, double dy)
        {
            _edgeData._p1.Offset(dx, dy);
            _edgeData._p2.Offset(dx, dy);
        }
        /// <summary>
        /// Keeps the given object as is, so later changes to it show through P1, P2 and Angle.
        /// </summary>
        internal void SetEdgeData(EdgeData e)
        {
            _edgeData = e;
        }
        public override string ToString()
        {
            if (_edgeData == null)
                return $"{Identifier}={Value}";
            else
                return $"{Identifier}={Value} P1({_edgeData._p1.X}|{_edgeData._p1.Y}, P2({_edgeData._p2.X}|{_edgeData._p2.Y}";
        }

        #region "IXmlSerializable"
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Reads Name, Length, DimStartPoint and DimEndPoint; a missing or unknown value makes the
        /// parse throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Identifier = reader.GetAttribute("Name");
            Value = double.Parse(reader.GetAttribute("Length"));

            DimStartPoint = (DimReference)Enum.Parse(typeof(DimReference), reader.GetAttribute("DimStartPoint"));
            DimEndPoint = (DimReference)Enum.Parse(typeof(DimReference), reader.GetAttribute("DimEndPoint"));
            
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Identifier);
            writer.WriteAttributeString("Length", Value.ToString());
            writer.WriteAttributeString("DimStartPoint", DimStartPoint.ToString());
            writer.WriteAttributeString("DimEndPoint", DimEndPoint.ToString());
        }

        /// <summary>
        /// Copies the stored values but not the layout, so P1, P2 and Angle report infinity until
        /// the owning profile runs Regen.
        /// </summary>
        public Object Clone()
        {
            BasicProfileEdge copy = new BasicProfileEdge();
            copy._length = _length;
            copy._identifier = _identifier;
            copy._edgeData = null;
            copy.DimStartPoint = DimStartPoint;
            copy.DimEndPoint = DimEndPoint;
            return copy;
        }
        #endregion
    }
}
