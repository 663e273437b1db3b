// Stand-in for Eyeshot's devDept.Eyeshot.EntityList: a list of entities with layer assignment, bounding box and group transforms.
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    public class EntityList : List<Entity>
    {
        public EntityList() { }

        public EntityList(IEnumerable<Entity> entities) : base(entities) { }

        public void Add(Entity entity, string layerName)
        {
            entity.LayerName = layerName;
            Add(entity);
        }

        public void AddRange(IEnumerable<Entity> entities, string layerName)
        {
            foreach (var e in entities) Add(e, layerName);
        }

        // the box is worked out from the entities whenever it is read
        public Point3D BoxMin => Box().Item1;
        public Point3D BoxMax => Box().Item2;

        private (Point3D, Point3D) Box()
        {
            var v = this.Select(e => e.BoxMin).Concat(this.Select(e => e.BoxMax)).Where(p => p != null).ToList();
            if (v.Count == 0) return (null, null);
            return (new Point3D(v.Min(p => p.X), v.Min(p => p.Y), v.Min(p => p.Z)), new Point3D(v.Max(p => p.X), v.Max(p => p.Y), v.Max(p => p.Z)));
        }

        public void UpdateBoundingBox() { }

        public void Translate(double dx, double dy, double dz = 0)
        {
            ForEach(e => e.Translate(dx, dy, dz));
        }

        public void Rotate(double angleInRadians, Vector3D axis, Point3D center)
        {
            ForEach(e => e.Rotate(angleInRadians, axis, center));
        }

        public void Regen() { }

        public void Regen(RegenParams data) => Regen();

        public void ClearSelection() => ForEach(e => e.Selected = false);
    }
}
