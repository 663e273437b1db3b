// Stand-in for Eyeshot's devDept.Eyeshot.Entities.ICurve: the curve queries the project calls (ends, tangents, points, lengths, intersections).
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public interface ICurve
    {
        Point3D StartPoint { get; }
        Point3D EndPoint { get; }
        Interval Domain { get; }
        double Length();
        Point3D PointAt(double t);
        Point3D[] IntersectWith(ICurve curve);
        Point3D[] IntersectWith(ICurve curve, double tolerance);
        Point3D[] IntersectWith(ICurve curve, double tolerance, bool sort);
        void Reverse();
    }
}
