/*
 * Loads the upper wedge geometry and nests the upper bending beam in its block. Each
 * UpperBendingbeamPosition change translates the beam by the delta along the normalized design
 * direction, with 2D Y as 3D X and 2D X as 3D Z.
 */
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class ClampingPackageUpperWedge : MachinePart, IComponentConsumer
	{
		private ClampingPackageUpperBendingBeam _bendingBeam;

		public ClampingPackageUpperWedge() : base("ClampingPackageUpperWedge")
		{
			_bendingBeam = new ClampingPackageUpperBendingBeam();

			LoadFiles();

			SimulationController.Instance.RegisterConsumer(ActiveComponents.UpperBendingbeamPosition, this);
		}

		public void ValueChanged(ValueObject value)
		{
			if (value.Componente == ActiveComponents.UpperBendingbeamPosition)
			{
				DoubleValue v = value as DoubleValue;
				// Applying value minus old value keeps the beam at the running sum of all changes
				// since the initial 0.0.
				Seltevik.Core.Util.Vector2D dir = VectorUtil.Normalize(Machine.Design.MoveDir_UpperBendingbeam) * (v.Value - v.OldValue);

				Vector3D translation = new Vector3D(dir.Y, 0, dir.X);
				_bendingBeam.Translate(translation);
			}
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/WP_oben_Keil_s");
			AddEntities(entities, b);

			b.Entities.Add(_bendingBeam);

			Blocks.Add(b);
		}
	}
}
