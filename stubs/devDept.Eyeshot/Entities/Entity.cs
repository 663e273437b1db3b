// Stand-in for Eyeshot's devDept.Eyeshot.Entities.Entity: keeps the attributes, points and bounding box of an entity and transforms them.
using System.Drawing;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public enum colorMethodType { byLayer, byEntity, byParent }

    public enum regenType { RegenAndCompile, RegenOnly }

    public abstract class Entity : ICloneable
    {
        protected Entity() { }

        protected Entity(Entity another)
        {
            Color = another.Color;
            ColorMethod = another.ColorMethod;
            LayerName = another.LayerName;
            MaterialName = another.MaterialName;
            LineTypeName = another.LineTypeName;
            LineTypeMethod = another.LineTypeMethod;
            LineWeight = another.LineWeight;
            LineWeightMethod = another.LineWeightMethod;
            Visible = another.Visible;
            Selectable = another.Selectable;
            EntityData = another.EntityData;
        }

        /// <summary>
        /// The serialization constructor ignores info and context in this stub, so a deserialized
        /// entity keeps only the property defaults, unlike Eyeshot, which restores the saved
        /// entity.
        /// </summary>
        protected Entity(SerializationInfo info, StreamingContext context) { }

        public Color Color { get; set; } = Color.Black;
        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;
        public string LayerName { get; set; } = "Default";
        public string MaterialName { get; set; }
        public string LineTypeName { get; set; }
        public colorMethodType LineTypeMethod { get; set; } = colorMethodType.byLayer;
        public float LineWeight { get; set; } = 1;
        public colorMethodType LineWeightMethod { get; set; } = colorMethodType.byLayer;
        public bool Visible { get; set; } = true;
        public bool Selected { get; set; }
        public bool Selectable { get; set; } = true;
        public object EntityData { get; set; }
        public regenType RegenMode { get; set; } = regenType.RegenAndCompile;

        // the points that define the entity (its tessellation for curved ones)
        public virtual Point3D[] Vertices { get; set; } = new Point3D[0];

        public Point3D BoxMin => Box(Vertices, true);
        public Point3D BoxMax => Box(Vertices, false);
        public Vector3D BoxSize => BoxMax - BoxMin;

        // the lowest (or highest) coordinates of the points, each axis on its own
        internal static Point3D Box(IList<Point3D> v, bool min)
        {
            if (v == null || v.Count == 0) return null;
            Func<IEnumerable<double>, double> f = min ? Enumerable.Min : Enumerable.Max;
            return new Point3D(f(v.Select(p => p.X)), f(v.Select(p => p.Y)), f(v.Select(p => p.Z)));
        }

        public void SetSelection(bool value) => Selected = value;

        public virtual void TransformBy(Transformation transformation)
        {
            Vertices = Vertices.Select(p => transformation * p).ToArray();
        }

        public virtual void Translate(double dx, double dy, double dz = 0) => TransformBy(new Translation(dx, dy, dz));

        public void Translate(Vector3D delta) => Translate(delta.X, delta.Y, delta.Z);

        public virtual void Rotate(double angleInRadians, Vector3D axis) => Rotate(angleInRadians, axis, Point3D.Origin);

        public virtual void Rotate(double angleInRadians, Vector3D axis, Point3D center) => TransformBy(new Rotation(angleInRadians, axis, center));

        /// <summary>
        /// In this stub Regen does nothing and ignores chordalErr, unlike Eyeshot, which
        /// regenerates the entity's drawing data.
        /// </summary>
        public virtual void Regen(double chordalErr) { }

        public virtual void Dispose() { }

        public virtual object Clone()
        {
            var e = (Entity)MemberwiseClone();
            e.Vertices = Vertices.Select(p => (Point3D)p.Clone()).ToArray();
            return e;
        }

        /// <summary>
        /// This stub always returns true, whatever data, center and radius are, unlike Eyeshot,
        /// which tests the entity against the view frustum.
        /// </summary>
        public virtual bool IsInFrustum(FrustumParams data, Point3D center, double radius) => true;

        public virtual void MoveTo(DrawParams data) { }
    }
}
