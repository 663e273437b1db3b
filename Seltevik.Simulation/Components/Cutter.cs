/*
 * Loads the cutter's OBJ geometry into a block named after the part and adds the part itself to
 * Entities for display.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class Cutter : MachinePart
	{
		public Cutter() : base("Cutter")
		{
			LoadFiles();
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/General/Schneider");
			AddEntities(entities, b);

			AddEntities(LoadObjFile("/General/Schneider"), b);
			Blocks.Add(b);

			Entities.Add(this);
		}
	}
}
