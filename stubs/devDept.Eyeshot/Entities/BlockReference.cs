// Stand-in for Eyeshot's devDept.Eyeshot.Entities.BlockReference: names a block and keeps its placement transformation.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class BlockReference : Entity
    {
        public string BlockName { get; set; }
        public Transformation Transformation { get; set; } = new Transformation();

        public BlockReference(string blockName)
        {
            BlockName = blockName;
        }

        public BlockReference(double x, double y, double z, string blockName, double scaleX, double scaleY, double scaleZ, double rotationInRadians) : this(blockName)
        {
            Transformation = new Translation(x, y, z) * new Rotation(rotationInRadians, Vector3D.AxisZ) * new Scaling(scaleX, scaleY, scaleZ);
        }

        public override void TransformBy(Transformation transformation)
        {
            Transformation = transformation * Transformation;
        }

        public override object Clone()
        {
            var b = (BlockReference)MemberwiseClone();
            b.Transformation = Transformation * new Transformation();
            return b;
        }

        // called on each frame of a running animation
        protected internal virtual void Animate(int frameNumber) { }
    }
}
