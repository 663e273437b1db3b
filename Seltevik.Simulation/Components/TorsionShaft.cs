/*
 * Rotates about Y through F1 and forwards each rotation to LeverSystem(1).RotateShaft. Three
 * BlockReferences to that system's block, shifted 863, 1726 and 2589 along −Y, draw the same
 * linkage at further positions.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Controls;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class TorsionShaft : RotatingPart
	{
		private LeverSystem leverSystem1;
		private BlockReference[] leverSystem;
		double[] dist = { -863, -1726, -2589 };

		public TorsionShaft() : base("TorsionShaft")
		{
			LoadFiles();

			Center = new Point3D(476.77221, 0, 539.00946);
			RotAxis = Vector3D.AxisY;

			leverSystem1 = new LeverSystem(1);

			leverSystem = new BlockReference[3];
			for (int i = 0; i < leverSystem.Length; i++)
			{
				// The name must match LeverSystem(1)'s block name, so the references show that
				// block's current contents without being rotated themselves.
				leverSystem[i] = new BlockReference("LeverSystem1");
				leverSystem[i].Translate(0, dist[i], 0);

				Entities.Add(leverSystem[i]);
			}
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/TorsionShaft");
			AddEntities(entities, b);
			Blocks.Add(b);

			Entities.Add(this);
		}

		public override void Rotate(double offset)
		{
			base.Rotate(offset);
			leverSystem1.RotateShaft(offset);
		}
	}
}
