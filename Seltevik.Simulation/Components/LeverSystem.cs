/*
 * Solves one stand's lever linkage in the XZ plane. The static points hold the moving joints
 * H1–H3, the wedge point H4 and the fixed pivots F1–F3, and lever-length circles around joints are
 * intersected to place the next joint. TorsionShaft.Rotate passes each shaft angle change to
 * RotateShaft, which moves H1, solves H2 and H3, turns the parts, and publishes the accumulated
 * clamping-beam angle and the wedge point's X shift.
 */
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Circle = devDept.Eyeshot.Entities.Circle;

namespace Seltevik.Simulation.Components
{
	public class LeverSystem : MachinePart
	{
		/// <summary>
		/// These points are static and mutable: RotateShaft transforms H1 in place and replaces H2
		/// and H3, so every instance and LeverLong's constructor read the current state.
		/// </summary>
		public static Point3D H1 = new Point3D(586.156, 0, 538.63269);
		public static Point3D H2 = new Point3D(346.77158, 0, 538.71976);

		public static Point3D H3 = new Point3D(336.6801, 0, 1034.61709);
		public static Point3D H4 = new Point3D(1099.189, 0, -497.76000);

		public static Point3D F1 = new Point3D(476.77221, 0, 539.00946);
		public static Point3D F2 = new Point3D(346.77221, 0, 238.71976);
		public static Point3D F3 = new Point3D(1159.28667, 0, 897.48829);

		private int _stand;
		Circle CircleH1, CircleF2, CircleH2, CircleF3;

		private double _rotation;
		private double _rotationClampingBeam;

		public const double _l1 = 110;
		public const double _l2 = 240;
		/// <summary>
		/// These lengths serve as circle radii; _l3 = 300 is the F2–H2 distance (538.71976 −
		/// 238.71976 along Z, same X).
		/// </summary>
		public const double _l3 = 300;
		public const double _l4 = 496;
		public const double _l5 = 832.451;
		public const double _l6 = 1396.542;

		private LeverTorsion leverTorsion;
		private LeverExcenter leverExcenter;
		private LeverShort leverShort;
		private LeverLong leverLong;
		private StandUpperPart standUpperPart;
		private StandLowerPart StandLowerPart;
		private Block leverSystem;

		public LeverSystem(int stand) : base($"LeverSystem{stand}")
		{
			_stand = stand;
			_rotation = 0;
			_rotationClampingBeam = 0;

			LoadParts();

			standUpperPart = new StandUpperPart(stand);
			StandLowerPart = new StandLowerPart(stand);

			CircleH1 = new Circle(Plane.XZ, H1, _l2);
			CircleF2 = new Circle(Plane.XZ, F2, _l3);
			CircleH2 = new Circle(Plane.XZ, H2, _l4);
			CircleF3 = new Circle(Plane.XZ, F3, _l5);

			leverSystem = new Block(Name);
			Blocks.Add(leverSystem);

			if (leverTorsion != null) leverSystem.Entities.Add(leverTorsion);
			if (leverExcenter != null) leverSystem.Entities.Add(leverExcenter);
			if (leverShort != null) leverSystem.Entities.Add(leverShort);
			if (leverLong != null) leverSystem.Entities.Add(leverLong);

			leverSystem.Entities.Add(standUpperPart);
			leverSystem.Entities.Add(StandLowerPart);

			Entities.Add(this);
		}

		private void LoadParts()
		{
		}

		public void RotateShaft(double offset)
		{
			_rotation += offset;

			double oldX = H1.X;
			double oldZ = H1.Z;

			Rotation r = new Rotation(offset, Vector3D.AxisY, LeverSystem.F1);
			H1.TransformBy(r);
			leverTorsion?.Rotate(offset);

			if (leverExcenter != null)
			{
				leverExcenter.Translate(H1.X - oldX, 0, H1.Z - oldZ);
				leverExcenter.Center.X = H1.X;
				leverExcenter.Center.Y = H1.Y;
				leverExcenter.Center.Z = H1.Z;
			}
			Vector3D vOld = new Vector3D(F2, H2);

			CircleH1.TransformBy(r);
			// H2 must lie on CircleF2 and on CircleH1 after it has moved with H1, so the first
			// intersection point becomes the new H2.
			var pall = CircleF2.IntersectWith(CircleH1, 0, true);
			Vector3D v1 = new Vector3D(F2, pall[0]);
			double angle = AngleBetweenV3D(vOld, v1);
			leverShort?.Rotate(-angle);

			// tempH2 is the old H2 shifted along with H1. The angle from it to the new H2, seen
			// from the new H1, is the excenter's own rotation.
			Point3D tempH2 = (Point3D)H2.Clone();
			tempH2.X += H1.X - oldX;
			tempH2.Z += H1.Z - oldZ;
			vOld = new Vector3D(H1, tempH2);
			v1 = new Vector3D(H1, pall[0]);
			angle = AngleBetweenV3D(vOld, v1);
			leverExcenter?.Rotate(-angle);

			Translation t = new Translation(pall[0].X - H2.X, 0, pall[0].Z - H2.Z);
			leverLong?.TransformBy(t);
			CircleH2.TransformBy(t);
			// The second intersection of the fixed F3 circle and the moved H2 circle is taken as
			// the new H3.
			var test = CircleF3.IntersectWith(CircleH2, 0, true);

			vOld = new Vector3D(H2, H3);
			v1 = new Vector3D(pall[0], test[1]);
			angle = AngleBetweenV3D(vOld, v1);
			if(leverLong != null)
			{
				leverLong.Center.X = pall[0].X;
				leverLong.Center.Y = pall[0].Y;
				leverLong.Center.Z = pall[0].Z;
				leverLong.Rotate(-angle);
			}

			// The stand upper part turns by the change of the F3→H3 direction. The negated running
			// sum is published, and ClampingPackageUpperLowerCheek rotates by its differences.
			vOld = new Vector3D(F3, H3);
			v1 = new Vector3D(F3, test[1]);
			angle = AngleBetweenV3D(vOld, v1);
			standUpperPart.Rotate(-angle);
			_rotationClampingBeam += -angle;

			SimulationController.Instance.UpdateValue(ActiveComponents.VirtualClampingMotor, _rotationClampingBeam);

			// beamRot uses the total angle and H4 is never reassigned, so dist is the wedge
			// point's X shift from its start, not a per-call change.
			Rotation beamRot = new Rotation(_rotationClampingBeam, Vector3D.AxisY, F3);
			Point3D beamH3 = (Point3D)H3.Clone();
			beamH3.TransformBy(beamRot);

			// Replaced only after every angle that needs the old H2 and H3 has been computed.
			H2 = pall[0];
			H3 = test[1];

			Point3D wedge = (Point3D)H4.Clone();
			wedge.TransformBy(beamRot);

			double dist = wedge.X - H4.X;
			SimulationController.Instance.UpdateValue(ActiveComponents.ClampingDistance, dist);
		}

		private double AngleBetweenV3D(Vector3D vec1, Vector3D vec2)
		{
			var vect1 = new Seltevik.Core.Util.Vector2D(vec1.X, vec1.Z);
			var vect2 = new Seltevik.Core.Util.Vector2D(vec2.X, vec2.Z);

			var angle = Seltevik.Core.Util.VectorUtil.AngleDir(vect1, vect2);

			return angle;
		}
	}
}
