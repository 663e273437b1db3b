/*
 * Loads the lower wedge geometry and nests the lower bending beam in its block; it is not added to
 * Entities, so it is drawn only through the cheek's block. Each LowerBendingbeamPosition change
 * translates the beam along the normalized bending-beam direction.
 */
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class ClampingPackageLowerWedge : MachinePart, IComponentConsumer
	{
		private ClampingPackageLowerBendingBeam _bendingBeam;

		public ClampingPackageLowerWedge() : base("ClampingPackageLowerWedge")
		{
			_bendingBeam = new ClampingPackageLowerBendingBeam();

			LoadFiles();

			SimulationController.Instance.RegisterConsumer(ActiveComponents.LowerBendingbeamPosition, this);
		}

		public void ValueChanged(ValueObject value)
		{
			if (value.Componente == ActiveComponents.LowerBendingbeamPosition)
			{
				DoubleValue v = value as DoubleValue;
				// Only new minus previous value is applied, so the beam's position is the running
				// sum of all changes.
				Seltevik.Core.Util.Vector2D dir = VectorUtil.Normalize(Machine.Design.MoveDir_LowerBendingbeam) * (v.Value - v.OldValue);

				Vector3D translation = new Vector3D(dir.Y, 0, dir.X);
				_bendingBeam.Translate(translation);
			}
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/WP_unten_Keil_s");
			AddEntities(entities, b);

			b.Entities.Add(_bendingBeam);

			Blocks.Add(b);
		}
	}
}
