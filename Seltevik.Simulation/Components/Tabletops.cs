/*
 * Builds the movable tabletops as one block from a single OBJ model and registers both the block
 * and this part; TableBasement moves it.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    internal class Tabletops : Components.MachinePart
    {
        public Tabletops() : base("Tabletops")
        {
            this.LoadFiles();
        }

        private void LoadFiles()
        {
            Block blk1 = new Block(this.Name);
            AddEntities(LoadObjFile("/Table/Tischplatten"), blk1);

            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
            MachinePart.Entities.Add(this);
        }
    }
}
