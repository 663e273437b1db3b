/*
 * Loads the upper bending beam's OBJ geometry into a block named after the part; the upper wedge
 * nests it in its own block and translates it.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	internal class ClampingPackageUpperBendingBeam : MachinePart
	{
		public ClampingPackageUpperBendingBeam() : base("ClampingPackageUpperBendingBeam")
		{
			LoadFiles();
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/WP_oben_Biegewange_s");
			AddEntities(entities, b);

			Blocks.Add(b);
		}
	}
}
