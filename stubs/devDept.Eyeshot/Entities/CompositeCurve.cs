// Stand-in for Eyeshot's devDept.Eyeshot.Entities.CompositeCurve: a chain of curves with real length, points and intersections.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class CompositeCurve : Entity, ICurve
    {
        public List<ICurve> CurveList { get; set; }

        public CompositeCurve(params ICurve[] curves) : this((IEnumerable<ICurve>)curves) { }

        public CompositeCurve(ICurve[] curves, double tolerance) : this((IEnumerable<ICurve>)curves) { }

        public CompositeCurve(IEnumerable<ICurve> curves)
        {
            CurveList = curves.ToList();
        }

        public CompositeCurve(IEnumerable<ICurve> curves, bool sort) : this(curves)
        {
            if (sort) SortAndOrient();
        }

        // puts the curves in chain order, each running on from the end of the one before
        public void SortAndOrient()
        {
            var joined = Utility.GetConnectedCurves(CurveList);
            CurveList = joined.SelectMany(c => c is CompositeCurve cc && !CurveList.Contains(c) ? cc.CurveList : new List<ICurve> { c }).ToList();
        }

        public override Point3D[] Vertices
        {
            get => CurveList.OfType<Entity>().SelectMany(e => e.Vertices).ToArray();
            set { }
        }

        public Point3D StartPoint => CurveList[0].StartPoint;
        public Point3D EndPoint => CurveList[CurveList.Count - 1].EndPoint;
        // the parameter runs over the curve lengths one after the other
        public Interval Domain => new Interval(0, Length());
        public bool IsClosed => CurveList.Count > 0 && StartPoint.DistanceTo(EndPoint) < 1e-9;

        public double Length() => CurveList.Sum(c => c.Length());

        private ICurve CurveAt(ref double t)
        {
            foreach (var c in CurveList)
            {
                double l = c.Length();
                if (t <= l || c == CurveList[CurveList.Count - 1]) return c;
                t -= l;
            }
            return null;
        }

        private static double Local(ICurve c, double s) => c.Domain.ParameterAt(c.Length() > 0 ? s / c.Length() : 0);

        public Point3D PointAt(double t)
        {
            var c = CurveAt(ref t);
            return c.PointAt(Local(c, t));
        }

        public Point3D[] IntersectWith(ICurve curve) => CurveMath.Intersect(this, curve, 0);
        public Point3D[] IntersectWith(ICurve curve, double tolerance) => CurveMath.Intersect(this, curve, tolerance);
        /// <summary>
        /// The sort flag is ignored here, so the points come unsorted, while Eyeshot sorts them
        /// along this curve when it is true.
        /// </summary>
        public Point3D[] IntersectWith(ICurve curve, double tolerance, bool sort) => CurveMath.Intersect(this, curve, tolerance);

        public void Reverse()
        {
            CurveList.Reverse();
            CurveList.ForEach(c => c.Reverse());
        }

        public override void TransformBy(Transformation transformation)
        {
            foreach (var e in CurveList.OfType<Entity>()) e.TransformBy(transformation);
        }

        public override object Clone()
        {
            var c = (CompositeCurve)MemberwiseClone();
            c.CurveList = CurveList.Select(e => (ICurve)((Entity)e).Clone()).ToList();
            return c;
        }

        /// <summary>
        /// Gives a Mesh that holds only points and no triangles, while Eyeshot's extrusion builds a
        /// meshed surface.
        /// </summary>
        public Mesh ExtrudeAsMesh(double dx, double dy, double dz) => new Mesh(Extrusion.Points(Vertices, new Vector3D(dx, dy, dz)));
    }
}
