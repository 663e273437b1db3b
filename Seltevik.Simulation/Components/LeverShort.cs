/*
 * Short lever that pivots about Y at F2's X and Z. LeverSystem.RotateShaft turns it by the change
 * of direction from F2 to joint H2, so it swings about that fixed pivot.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class LeverShort : MovingPart
	{
		public LeverShort(int stand) : base($"LeverShort{stand}")
		{
			Center = new Point3D(346.77221, 2045, 238.71976);
			RotAxis = Vector3D.AxisY;
			LoadFiles(1);
		}

		private void LoadFiles(int stand)
		{
			Block b = new Block(Name);
			var entities = LoadObjFile($"/ST{stand}/ST1_Hebel_kurz");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}
}
