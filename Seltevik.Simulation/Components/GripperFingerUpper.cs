/*
 * Builds the upper finger of one gripper, which pivots about the world Y axis through its own
 * fixed point, and loads its OBJ model into its own block. It turns opposite to the lower finger
 * and by a larger amount.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class GripperFingerUpper : RotatingPart
    {

        public GripperFingerUpper(int nbr) : base($"GripperFingerUpper{nbr}")
        {
            this.Center = new Point3D(1115.758, 0, -374.447);
            this.RotAxis = Vector3D.AxisY;
            this.LoadFiles();
        }

        /// <summary>
        /// When opening, this finger turns by -0.35 and the lower finger by +0.15, so the two
        /// fingers swing apart. Closing reverses both turns.
        /// </summary>
        public void OpenGripper(bool open)
        {
            if (open)
                this.Rotate(-0.35, this.RotAxis, this.Center);
            else
                this.Rotate(+0.35, this.RotAxis, this.Center);
        }

        private void LoadFiles()
        {

            Block blk1 = new Block(this.Name);

            AddEntities(LoadObjFile("/Gripper/Greiferfinger_oben"), blk1);

            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
        }
    }
}
