/*
 * Stand is an empty named part. StandLowerPart loads the stand's fixed lower frame. StandUpperPart
 * pivots about Y through F3's coordinates and is always built from the stand 1 files;
 * LeverSystem.RotateShaft rotates it by each change of the F3→H3 angle.
 */
using devDept.Eyeshot;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class Stand : MachinePart
	{
		public Stand(int number) : base($"Stand {number}")
		{
		}
	}

	public class StandLowerPart : MachinePart
	{
		public StandLowerPart(int stand): base($"LowerPart{stand}")
		{
			LoadFiles(stand);
		}

		private void LoadFiles(int stand)
		{
			Block b = new Block(Name);
			var entities = LoadObjFile($"/ST{stand}/ST1_Staender_Unterteil_s");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}

	public class StandUpperPart : RotatingPart
	{
		public StandUpperPart(int stand) : base($"UpperPart{stand}")
		{
			Center = new Point3D(1159.28667, 0, 897.48829);
			RotAxis = Vector3D.AxisY;

			LoadFiles(1);
		}

		private void LoadFiles(int stand)
		{
			Block b = new Block(Name);
			var entities = LoadObjFile($"/ST{stand}/ST1_Staender_Oberteil_s");
			AddEntities(entities, b);
			Blocks.Add(b);
		}
	}
}
