/*
 * Loads the lower bending beam's OBJ geometry into a block named after the part; the lower wedge
 * nests this part in its own block and moves it.
 */
using devDept.Eyeshot;

namespace Seltevik.Simulation.Components
{
	public class ClampingPackageLowerBendingBeam : MachinePart
	{
		public ClampingPackageLowerBendingBeam() : base("ClampingPackageLowerBendingBeam")
		{
			LoadFiles();
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/WP_unten_Biegewange_s2");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}
}
