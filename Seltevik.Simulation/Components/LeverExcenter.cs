/*
 * Eccentric lever that pivots about Y through its Center. When LeverSystem.RotateShaft holds one,
 * it moves the lever with joint H1, resets Center to the new H1 and rotates it.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class LeverExcenter : MovingPart
	{
		private double _offsetX;
		private double _offsetY;
		private double _rotation;

		public LeverExcenter(int stand) : base($"Excenter{stand}")
		{
			Center = new Point3D(586.156, 2045, 538.63269);
			RotAxis = Vector3D.AxisY;

			// Geometry always comes from the stand 1 files; the stand argument only changes the
			// name.
			LoadFiles(1);
		}

		private void LoadFiles(int stand)
		{
			Block b = new Block(Name);
			var entities = LoadObjFile($"/ST{stand}/ST1_Hebel_excenter");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}
}
