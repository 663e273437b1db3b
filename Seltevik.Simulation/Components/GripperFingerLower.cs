/*
 * Builds the lower finger of one gripper, which pivots about the world Y axis through a fixed
 * point, and loads its OBJ model into its own block. OpenGripper turns it by the same amount one
 * way to open and the other way to close.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class GripperFingerLower : RotatingPart
    {

        public GripperFingerLower(int nbr) : base($"GripperFingerLower{nbr}")
        {
            this.Center = new Point3D(1068.840, 0, -320.376);
            this.RotAxis = Vector3D.AxisY;
            this.LoadFiles();
        }

        /// <summary>
        /// This calls the library rotation with the stored axis and centre directly rather than
        /// RotatingPart.Rotate(double), so _currentAngle is left unchanged.
        /// </summary>
        public void OpenGripper(bool open)
        {
            if (open)
                this.Rotate(0.15, this.RotAxis, this.Center);
            else
                this.Rotate(-0.15, this.RotAxis, this.Center);
        }

        private void LoadFiles()
        {

            Block blk1 = new Block(this.Name);

            AddEntities(LoadObjFile("/Gripper/Greiferfinger_unten"), blk1);

            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
        }
    }
}
