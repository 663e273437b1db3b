// Stand-in for Eyeshot's devDept.Eyeshot.Entities.ICurve: the curve queries the project calls (ends, tangents, points, lengths, intersections).
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public interface ICurve
    {
        Point3D StartPoint { get; }
        Point3D EndPoint { get; }
        Vector3D StartTangent { get; }
        Vector3D EndTangent { get; }
        Interval Domain { get; }
        bool IsClosed { get; }
        double Length();
        Point3D PointAt(double t);
        bool ClosestPointTo(Point3D point, out double t);
        Point3D[] IntersectWith(ICurve curve);
        Point3D[] IntersectWith(ICurve curve, double tolerance);
        Point3D[] IntersectWith(ICurve curve, double tolerance, bool sort);
        void Reverse();
        ICurve Offset(double amount, Vector3D planeNormal);
    }
}
