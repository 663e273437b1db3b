/*
 * Torsion lever that pivots about Y at F1's X and Z, the shaft axis. LeverSystem.RotateShaft
 * rotates it by the same offset it gives the shaft.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class LeverTorsion : RotatingPart
	{
		public LeverTorsion(int stand) : base($"Torsion{stand}")
		{
			Center = new Point3D(476.77221, 0, 539.00946);
			RotAxis = Vector3D.AxisY;

			LoadFiles(1);
		}

		private void LoadFiles(int stand)
		{
			Block b = new Block(Name);
			var entities = LoadObjFile($"/ST{stand}/ST1_Hebel_torsion");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}
}
