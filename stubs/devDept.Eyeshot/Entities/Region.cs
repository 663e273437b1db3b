// Stand-in for Eyeshot's devDept.Eyeshot.Entities.Region: a planar area bounded by contours; extruding or revolving it gives a Brep holding the swept points and faces.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Region : Entity
    {
        public List<ICurve> ContourList { get; set; }

        public Region(params ICurve[] contours)
        {
            ContourList = contours.ToList();
        }

        public Region(Region another, bool keepTessellation) : base(another)
        {
            ContourList = another.ContourList.Select(c => (ICurve)((Entity)c).Clone()).ToList();
        }

        public override Point3D[] Vertices
        {
            get => ContourList.OfType<Entity>().SelectMany(e => e.Vertices).ToArray();
            set { }
        }

        public static Region CreateCircle(Plane plane, Point3D center, double radius) => new Region(new Circle(plane, center, radius));

        public static Region CreateCircle(double x, double y, double radius) => CreateCircle(Plane.XY, new Point3D(x, y), radius);

        public static Region CreateRectangle(double x, double y, double width, double height) =>
            CreatePolygon(new Point3D(x, y), new Point3D(x + width, y), new Point3D(x + width, y + height), new Point3D(x, y + height));

        public static Region CreateHexagon(double x, double y, double radius, double rotation, bool inscribed)
        {
            double r = inscribed ? radius : radius / Math.Cos(Math.PI / 6);
            return CreatePolygon(Enumerable.Range(0, 6).Select(i => new Point3D(x + r * Math.Cos(rotation + i * Math.PI / 3), y + r * Math.Sin(rotation + i * Math.PI / 3))).ToArray());
        }

        public static Region CreatePolygon(params Point2D[] points) => CreatePolygon(points.Select(p => new Point3D(p.X, p.Y)).ToArray());

        public static Region CreatePolygon(params Point3D[] points)
        {
            var closed = points.Concat(new[] { (Point3D)points[0].Clone() }).ToList();
            return new Region(new LinearPath(closed));
        }

        public override void TransformBy(Transformation transformation)
        {
            foreach (var e in ContourList.OfType<Entity>()) e.TransformBy(transformation);
        }

        public override object Clone() => new Region(this, false);

        public Brep ExtrudeAsBrep(double dx, double dy, double dz) => Extrusion.Extrude(Vertices, new Vector3D(dx, dy, dz));

        public Brep RevolveAsBrep(double angleInRadians, Vector3D axis, Point3D center, double tolerance) => Extrusion.Revolve(Vertices, angleInRadians, axis, center);

        /// <summary>
        /// Draws nothing in this stub, while Eyeshot's Region draws its edges here.
        /// </summary>
        protected virtual void DrawEdges(DrawParams data) { }
    }

    internal static class Extrusion
    {
        private static Point3D[] Contour(Point3D[] points)
        {
            var list = points.ToList();
            while (list.Count > 1 && list[0].DistanceTo(list[list.Count - 1]) < 1e-9) list.RemoveAt(list.Count - 1);
            return list.ToArray();
        }

        public static Point3D[] Points(Point3D[] points, Vector3D delta) => points.Concat(points.Select(p => p + delta)).ToArray();

        // faces: bottom, top, then one side per contour segment; edges: bottom, top, then the lateral ones
        public static Brep Extrude(Point3D[] points, Vector3D delta)
        {
            var bottom = Contour(points);
            var top = bottom.Select(p => p + delta).ToArray();
            return Build(bottom, top, bottom.Concat(top).ToArray(), true);
        }

        public static Brep Revolve(Point3D[] points, double angle, Vector3D axis, Point3D center)
        {
            var start = Contour(points);
            var r = new Rotation(angle, axis, center);
            var end = start.Select(p => r * p).ToArray();
            const int steps = 16;
            var swept = Enumerable.Range(0, steps + 1).SelectMany(i => start.Select(p => new Rotation(angle * i / steps, axis, center) * p)).ToArray();
            return Build(start, end, swept, false);
        }

        private static Brep Build(Point3D[] a, Point3D[] b, Point3D[] all, bool planarSides)
        {
            int n = a.Length;
            var faces = new List<Brep.Face> { new Brep.Face(PlaneOf(a)), new Brep.Face(PlaneOf(b)) };
            var edges = new List<Brep.Edge>();
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                // A revolved side face gets a null plane in this stub, while Eyeshot builds a real
                // surface of revolution for it.
                faces.Add(new Brep.Face(planarSides ? PlaneOf(new[] { a[i], a[j], b[j], b[i] }) : null));
            }
            for (int i = 0; i < n; i++) edges.Add(new Brep.Edge(new Line((Point3D)a[i].Clone(), (Point3D)a[(i + 1) % n].Clone())));
            for (int i = 0; i < n; i++) edges.Add(new Brep.Edge(new Line((Point3D)b[i].Clone(), (Point3D)b[(i + 1) % n].Clone())));
            for (int i = 0; i < n; i++) edges.Add(new Brep.Edge(new Line((Point3D)a[i].Clone(), (Point3D)b[i].Clone())));
            return new Brep(all, edges.ToArray(), faces.ToArray());
        }

        private static Plane PlaneOf(Point3D[] p)
        {
            for (int i = 2; i < p.Length; i++)
            {
                var n = Vector3D.Cross(p[1] - p[0], p[i] - p[0]);
                if (n.Length > 1e-9) return new Plane((Point3D)p[0].Clone(), n);
            }
            return null;
        }
    }
}
