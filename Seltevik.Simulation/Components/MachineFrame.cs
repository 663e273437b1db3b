/*
 * Builds the static frame as one block made from two OBJ models and registers both the block and
 * this part for display.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    internal class MachineFrame : MachinePart
    {
        public MachineFrame() : base("MachineFrame")
        {
            this.LoadFiles();
        }

        private void LoadFiles()
        {
            Block blk1 = new Block(this.Name);
            AddEntities(LoadObjFile("/General/Rahmen_hoch"), blk1);
            AddEntities(LoadObjFile("/General/Rahmen_hinten"), blk1);

            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
            MachinePart.Entities.Add(this);
        }
    }
}
