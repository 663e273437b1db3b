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
        public Point3D BoxMin => Entity.Box(this.Select(e => e.BoxMin).Where(p => p != null).ToList(), true);
        public Point3D BoxMax => Entity.Box(this.Select(e => e.BoxMax).Where(p => p != null).ToList(), false);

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
