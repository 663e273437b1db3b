// Stand-in for Eyeshot's devDept.Eyeshot.Entities.Brep, Mesh and Solid: keep their points, faces and edges and transform them; no solid modelling.
using System.Drawing;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Brep : Entity
    {
        public Face[] Faces { get; set; }
        public Edge[] Edges { get; set; }

        /// <summary>
        /// The inner loops and the tolerance are ignored in this stub, while Eyeshot's Brep builds
        /// its faces from them.
        /// </summary>
        public Brep(Point3D[] vertices, Edge[] edges, Face[] faces, Face[][] inners = null, double tolerance = 0.001)
        {
            Vertices = vertices;
            Edges = edges;
            Faces = faces;
        }

        public Brep(Brep another, bool keepTessellation = false) : base(another)
        {
            Vertices = another.Vertices.Select(p => (Point3D)p.Clone()).ToArray();
            Edges = another.Edges.Select(e => new Edge((ICurve)((Entity)e.Curve).Clone())).ToArray();
            Faces = another.Faces.Select(f => new Face(f.Surface.Plane == null ? null : (Plane)f.Surface.Plane.Clone()) { Color = f.Color }).ToArray();
        }

        public Brep(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void TransformBy(Transformation transformation)
        {
            base.TransformBy(transformation);
            foreach (var e in Edges) ((Entity)e.Curve).TransformBy(transformation);
            foreach (var f in Faces) f.Surface.Plane?.TransformBy(transformation);
        }

        public override object Clone() => new Brep(this);

        // solid modelling is not stood in for: these leave the Brep as it is
        public void RevolveFace(int faceIndex, double angleInRadians, Vector3D axis, Point3D center) { }

        public void RevolveRemove(Region region, double angleInRadians, Vector3D axis, Point3D center) { }

        public bool CutBy(Plane plane) => false;

        /// <summary>
        /// Empty here, so an override that calls the base draws no edges, while Eyeshot draws them.
        /// </summary>
        protected virtual void DrawEdges(DrawParams data) { }

        public class Face
        {
            public Face(Plane plane)
            {
                Surface = new Surface(plane);
            }

            public Color Color { get; set; } = Color.Empty;
            public Surface Surface { get; }

            public Plane IsPlanar() => Surface.Plane;
        }

        public class Edge
        {
            public Edge(ICurve curve)
            {
                Curve = curve;
            }

            public ICurve Curve { get; }
        }
    }

    public class Surface
    {
        internal Plane Plane;

        internal Surface(Plane plane)
        {
            Plane = plane;
        }

        public bool IsPlanar(double tolerance, out Plane plane)
        {
            plane = Plane == null ? null : (Plane)Plane.Clone();
            return Plane != null;
        }
    }

    public class Mesh : Entity
    {
        public Mesh(Point3D[] vertices)
        {
            Vertices = vertices;
        }

        /// <summary>
        /// Only copies the points into the Solid, while Eyeshot builds a solid from the mesh.
        /// </summary>
        public Solid ConvertToSolid() => new Solid(Vertices.Select(p => (Point3D)p.Clone()).ToArray());
    }

    public class Solid : Entity
    {
        public Solid(Point3D[] vertices)
        {
            Vertices = vertices;
        }
    }
}
