/*
 * Builds the movable actuator of one numbered gripper by loading a single OBJ model into a block
 * named after the part and registering that block in the shared block list.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class GripperActuator : MachinePart
    {
        public GripperActuator(int nbr) : base($"GripperActuator{nbr}")
        {
            this.LoadFiles();
        }

        private void LoadFiles()
        {

            Block blk1 = new Block(this.Name);

            AddEntities(LoadObjFile("/Gripper/Greifer_Aktuator"), blk1);

            // Only the block is registered; the part is not added to Entities, so it appears only
            // through the block of the part that contains it.
            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
        }
    }
}
