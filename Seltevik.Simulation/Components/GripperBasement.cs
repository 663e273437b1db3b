/*
 * Builds the fixed gripper base as one block from a single OBJ model and registers both the block
 * and this part for display.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class GripperBasement : MachinePart
    {
        public GripperBasement() : base("GripperBasement")
        {
            this.LoadFiles();
        }

        private void LoadFiles()
        {

            Block blk1 = new Block(this.Name);

            AddEntities(LoadObjFile("/Gripper/Greifer_statisch"), blk1);

            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
            // Machine adds two more references to this same block at other Y offsets, so this
            // instance is the one left at the origin.
            MachinePart.Entities.Add(this);
        }
    }
}
