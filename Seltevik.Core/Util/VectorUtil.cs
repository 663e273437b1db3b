namespace Seltevik.Core.Util
{
    public static class VectorUtil
    {
        public static Vector2D Normalize(Vector2D v)
        {
            double l = v.Length;
            // A zero vector stays zero, instead of dividing by zero and giving NaN.
            if (l == 0) return new Vector2D();
            return new Vector2D(v.X / l, v.Y / l);
        }

        // rotates counterclockwise by rad
        public static Vector2D Rotate(Vector2D v, double rad)
        {
            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);
            // Example: (1,0) rotated by PI/2 gives (0,1).
            return new Vector2D(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
        }

        // perpendicular vector, turned 90° counterclockwise
        public static Vector2D TurnLeft(Vector2D v)
        {
            return new Vector2D(-v.Y, v.X);
        }

        // signed angle in rad from v1 to v2 (-PI..PI), counterclockwise positive
        public static double AngleDir(Vector2D v1, Vector2D v2)
        {
            // Atan2 of the cross and dot products. Example: (1,0) to (0,1) gives PI/2, and (1,0)
            // to (0,-1) gives -PI/2.
            return Math.Atan2(v1.X * v2.Y - v1.Y * v2.X, v1.X * v2.X + v1.Y * v2.Y);
        }
    }
}
