/*
 * Pivots about Y through F3's coordinates and listens to two components. VirtualClampingMotor,
 * which LeverSystem.RotateShaft publishes as the accumulated clamping-beam angle, turns the cheek
 * by each change, so it follows StandUpperPart. UpperWedgePosition translates the nested upper
 * wedge along the design's normalized direction, mapped into XZ.
 */
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class ClampingPackageUpperLowerCheek : RotatingPart, IComponentConsumer
	{
		private ClampingPackageUpperWedge wedge;

		public ClampingPackageUpperLowerCheek() : base("ClampingPackageUpperLowerCheek")
		{
			// Same point as LeverSystem.F3 and StandUpperPart's Center, so the cheek and the stand
			// upper part share one pivot.
			Center = new Point3D(1159.28667, 0, 897.48829);
			RotAxis = Vector3D.AxisY;

			wedge = new ClampingPackageUpperWedge();

			LoadFiles();

			SimulationController.Instance.RegisterConsumer(ActiveComponents.VirtualClampingMotor, this);
			SimulationController.Instance.RegisterConsumer(ActiveComponents.UpperWedgePosition, this);
		}

		public void ValueChanged(ValueObject value)
		{
			if (value.Componente == ActiveComponents.VirtualClampingMotor)
			{
				DoubleValue v = value as DoubleValue;
				// Only the delta is applied: an accumulated angle moving from 0.02 to 0.05 turns
				// the cheek by 0.03.
				Rotate(v.Value - v.OldValue);
			}
			else if (value.Componente == ActiveComponents.UpperWedgePosition)
			{
				DoubleValue v = value as DoubleValue;
				Seltevik.Core.Util.Vector2D dir = VectorUtil.Normalize(Machine.Design.MoveDir_UpperWedge) * (v.Value - v.OldValue);

				Vector3D translation = new Vector3D(dir.Y, 0, dir.X);
				wedge.Translate(translation);
			}
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/WP_oben_Unterwange_s");
			AddEntities(entities, b);

			b.Entities.Add(wedge);

			Blocks.Add(b);
			Entities.Add(this);
		}
	}
}
