/*
 * An Eyeshot line extended with an ID and a conicity value, constructible from many point,
 * coordinate, segment and line forms.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Runtime.Serialization;

namespace Seltevik.App.Drafting
{
    public class BendLine : Line, ICurve, IBendEntity
    {
        public double Conicity { get; set; }
        public string ID { get; set; }

        public BendLine(Point3D start, Point3D end) : base(start, end)
        {
            Conicity = 0;
        }


        public BendLine(double x1, double y1, double x2, double y2) : base(x1, y1, x2, y2)
        {
            Conicity = 0;
        }

        public BendLine(Segment2D segment) : base(segment)
        {
            Conicity = 0;
        }

        public BendLine(Segment3D segment) : base(segment)
        {
            Conicity = 0;
        }

        /// <summary>
        /// The copy constructors leave Conicity and ID at their defaults, so Clone sets both
        /// afterwards to keep them on the copy.
        /// </summary>
        public BendLine(Line line) : base(line, false)
        {
        }

        public BendLine(BendLine line) : base(line, false)
        {
        }


        public BendLine(Plane sketchPlane, double x1, double y1, double x2, double y2) : base(sketchPlane, x1, y1, x2, y2)
        {
        }


        public BendLine(double x1, double y1, double z1, double x2, double y2, double z2) : base(x1, y1, z1, x2, y2, z2)
        {
        }

        public BendLine(Plane sketchPlane, Point2D startPoint, Point2D endPoint) : base(sketchPlane, startPoint, endPoint)
        {
        }

        /// <summary>
        /// Serialization constructor that defers entirely to the base Line.
        /// </summary>
        public BendLine(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public override object Clone()
        {
            var line = new BendLine(this);
            line.Conicity = Conicity;
            line.ID = ID;

            return line;
        }

        public override string ToString()
        {
            return string.Format("Line {0}: {1:0.00}", ID, Length());
        }
    }
}
