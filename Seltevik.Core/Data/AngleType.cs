namespace Seltevik.Core.Data
{
	// how an angle is entered and shown
	public enum AngleType
	{
		/// <summary>
		/// The values are fixed explicitly, so stored numbers keep their meaning if the members are
		/// reordered.
		/// </summary>
		Z = 0,
		BendingAngle = 1,
		InsideAngle = 2
	}
}
