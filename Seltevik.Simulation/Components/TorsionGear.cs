/*
 * Each TorsionMotor change turns the gear about Y through (341.772, 642, 391.446) by the delta.
 * The overridden Rotate passes every gear rotation to the TorsionShaft it creates, and building
 * that shaft builds the lever system, so the motor value drives the whole linkage. TorsionMotor
 * only loads and shows the motor geometry.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Controls;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;

namespace Seltevik.Simulation.Components
{
	public class TorsionGear : RotatingPart, IComponentConsumer
	{
		TorsionShaft _shaft;

		public TorsionGear() : base("TorsionGear")
		{
			LoadFiles();

			Center = new Point3D(341.772, 642, 391.446);
			Point3D diameter = new Point3D(341.772, 874, 391.446);
			RotAxis = Vector3D.AxisY;

			_shaft = new TorsionShaft();

			SimulationController.Instance.RegisterConsumer(ActiveComponents.TorsionMotor, this);
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			b.Units = linearUnitsType.Millimeters;
			var entities = LoadObjFile("/Clamping/TorsionGear");
			AddEntities(entities, b);
			Blocks.Add(b);

			Entities.Add(this);
		}

		public override void Rotate(double offset)
		{
			base.Rotate(offset);
			// The shaft turns half as far, in the opposite direction: a gear rotation of 0.2 turns
			// it by −0.1.
			_shaft.Rotate(-offset / 2);
		}

		public void ValueChanged(ValueObject value)
		{
			if (value.Componente == ActiveComponents.TorsionMotor)
			{
				DoubleValue v = value as DoubleValue;
				Rotate(v.Value - v.OldValue);
			}
		}
	}

	public class TorsionMotor : MachinePart
	{
		public TorsionMotor() : base("TorsionMotor")
		{
			LoadFiles();
		}

		private void LoadFiles()
		{
			Block b = new Block(Name);
			var entities = LoadObjFile("/Clamping/TorsionMotor");
			AddEntities(entities, b);
			Blocks.Add(b);
			Entities.Add(this);
		}
	}
}
