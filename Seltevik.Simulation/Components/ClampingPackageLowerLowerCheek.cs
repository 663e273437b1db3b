/*
 * Loads the lower cheek geometry, nests the lower wedge in its block and adds itself to Entities.
 * On each LowerWedgePosition change it moves the wedge by the change along the design's normalized
 * wedge direction.
 */
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	internal class ClampingPackageLowerLowerCheek : MachinePart, IComponentConsumer
	{
		private ClampingPackageLowerWedge wedge;

		public ClampingPackageLowerLowerCheek() : base("ClampingPackageLowerLowerCheek")
		{
			wedge = new ClampingPackageLowerWedge();

			LoadFiles();

			SimulationController.Instance.RegisterConsumer(ActiveComponents.LowerWedgePosition, this);
		}

		public void ValueChanged(ValueObject value)
		{
			if(value.Componente == ActiveComponents.LowerWedgePosition)
			{
				DoubleValue v = value as DoubleValue;
				Seltevik.Core.Util.Vector2D dir = VectorUtil.Normalize(Machine.Design.MoveDir_LowerWedge) * (v.Value - v.OldValue);

				// The 2D Y becomes 3D X and the 2D X becomes 3D Z, so motion stays in the XZ
				// plane; a change of 5 along (0, 1) gives (5, 0, 0).
				Vector3D translation = new Vector3D(dir.Y, 0, dir.X);
				wedge.Translate(translation);
			}
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/WP_unten_Unterwange_s");
			AddEntities(entities, b);

			b.Entities.Add(wedge);

			Blocks.Add(b);
			Entities.Add(this);
		}
	}
}
