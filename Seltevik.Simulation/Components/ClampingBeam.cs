/*
 * Assembles the clamping beam by constructing a torsion gear and both lower-cheek packages. Their
 * constructors load geometry and register with SimulationController, which wires up the whole
 * clamping chain.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.Simulation.Components
{
	public class ClampingBeam : MachinePart
	{
		private TorsionGear gear;
		private ClampingPackageUpperLowerCheek packageUpperLowerCheek;
		private ClampingPackageLowerLowerCheek packageLowerLowerCheek;

		public ClampingBeam() : base("ClampingBeam")
		{
			gear = new TorsionGear();
			packageUpperLowerCheek = new ClampingPackageUpperLowerCheek();
			packageLowerLowerCheek = new ClampingPackageLowerLowerCheek();
		}
	}
}
