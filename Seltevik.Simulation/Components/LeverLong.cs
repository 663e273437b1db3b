/*
 * Long lever that pivots about Y through a copy of LeverSystem.H2. LeverSystem.RotateShaft
 * translates it, moves its Center and then rotates it.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class LeverLong : MovingPart
	{
		public LeverLong(int stand) : base($"LeverLong{stand}")
		{
			// Cloned because RotateShaft writes Center's coordinates in place, which would
			// otherwise alter the static H2.
			Center = (Point3D)LeverSystem.H2.Clone();
			RotAxis = Vector3D.AxisY;

			LoadFiles(1);
		}

		private void LoadFiles(int stand)
		{
			Block b = new Block(Name);
			var entities = LoadObjFile($"/ST{stand}/ST1_Hebel_lang");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}
}
