// Stand-in for Eyeshot's devDept.Eyeshot.Entities.Text and dimensions: keep the text, its place and the dimension settings; nothing is drawn.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public enum linearDimensionUnitsType { Decimal, Fractional }

    public class Text : Entity
    {
        public enum alignmentType { BaselineLeft, MiddleCenter, BottomCenter }

        public Plane Plane { get; set; }
        protected string TextString { get; set; }
        public double Height { get; set; }
        public alignmentType Alignment { get; set; } = alignmentType.BaselineLeft;
        public bool Billboard { get; set; }

        public Text(Point3D insertionPoint, string textString, double height) : this(new Plane((Point3D)insertionPoint.Clone(), Vector3D.AxisX, Vector3D.AxisY), textString, height) { }

        public Text(double x, double y, string textString, double height) : this(new Point3D(x, y), textString, height) { }

        public Text(Plane plane, string textString, double height)
        {
            Plane = plane;
            TextString = textString;
            Height = height;
        }

        // corners of the text's box around its insertion point
        protected Point3D[] TextBox(Point3D at, string text)
        {
            // The width is guessed at 0.6 of the height per character, while Eyeshot measures the
            // string with its font; for example, height 10 and 4 characters give a half width of
            // 12 and a half height of 5.
            double w = Height * 0.6 * (text?.Length ?? 0) / 2, h = Height / 2;
            return new[] { at - Plane.AxisX * w - Plane.AxisY * h, at + Plane.AxisX * w - Plane.AxisY * h, at + Plane.AxisX * w + Plane.AxisY * h, at - Plane.AxisX * w + Plane.AxisY * h };
        }

        public override Point3D[] Vertices
        {
            get => TextBox(Plane.Origin, TextString);
            set { }
        }

        public override void TransformBy(Transformation transformation) => Plane.TransformBy(transformation);

        public override object Clone()
        {
            var t = (Text)MemberwiseClone();
            t.Plane = (Plane)Plane.Clone();
            return t;
        }
    }

    public abstract class Dimension : Text
    {
        protected Point3D[] points;

        protected Dimension(Plane plane, double textHeight, params Point3D[] definitionPoints) : base((Plane)plane.Clone(), null, textHeight)
        {
            points = definitionPoints.Select(p => (Point3D)p.Clone()).ToArray();
        }

        public double ArrowheadSize { get; set; }
        public string TextOverride { get; set; }
        public string TextSuffix { get; set; }
        public int Precision { get; set; } = 2;

        protected abstract double Value { get; }
        protected abstract Point3D TextPosition { get; }

        private string MeasureText => TextOverride ?? Value.ToString("F" + Precision) + TextSuffix;

        // definition points, then the box of the text
        public override Point3D[] Vertices
        {
            get => points.Concat(TextBox(TextPosition, MeasureText)).ToArray();
            set { }
        }

        public override void TransformBy(Transformation transformation)
        {
            base.TransformBy(transformation);
            points = points.Select(p => transformation * p).ToArray();
        }

        public override object Clone()
        {
            var d = (Dimension)base.Clone();
            d.points = points.Select(p => (Point3D)p.Clone()).ToArray();
            return d;
        }
    }

    public class LinearDim : Dimension
    {
        /// <summary>
        /// Stored but unused in this stub: the measured text is always written as a decimal, while
        /// Eyeshot writes it as a fraction when this is Fractional.
        /// </summary>
        public linearDimensionUnitsType LinearDimensionUnits { get; set; }
        public double LinearScale { get; set; } = 1;

        public LinearDim(Plane plane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition, double textHeight)
            : base(plane, textHeight, extLine1, extLine2, dimLinePosition) { }

        public Point3D ExtLine1 => points[0];
        public Point3D ExtLine2 => points[1];

        // distance of the two points along the plane's X axis
        protected override double Value => Math.Abs(Vector3D.Dot(points[1] - points[0], Plane.AxisX)) * LinearScale;

        protected override Point3D TextPosition
        {
            get
            {
                var mid = Point3D.MidPoint(points[0], points[1]);
                return mid + Plane.AxisY * Vector3D.Dot(points[2] - mid, Plane.AxisY);
            }
        }
    }

    public class AngularDim : Dimension
    {
        public AngularDim(Plane plane, Point3D startPoint, Point3D endPoint, Point3D dimLinePosition, double textHeight)
            : base(plane, textHeight, startPoint, endPoint, dimLinePosition) { }

        // angle in degrees at the plane's origin between the two points
        protected override double Value => Vector3D.AngleBetween(points[0] - Plane.Origin, points[1] - Plane.Origin) * 180 / Math.PI;

        protected override Point3D TextPosition => points[2];
    }

    public class Point : Entity
    {
        public Point(Point3D position, float size = 1)
        {
            Position = position;
            Size = size;
        }

        public Point(Point2D position, float size = 1) : this(new Point3D(position.X, position.Y), size) { }

        public Point(double x, double y, double z = 0, float size = 1) : this(new Point3D(x, y, z), size) { }

        public Point3D Position { get; set; }
        public float Size { get; set; }

        public override Point3D[] Vertices
        {
            get => new[] { Position };
            set => Position = value[0];
        }
    }
}
