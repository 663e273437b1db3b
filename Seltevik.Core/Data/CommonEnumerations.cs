namespace Seltevik.Core.Data
{
	public enum BasicProfileEndpoint
	{
		Begin = 0,
		End = 1
	}

	public enum ColorSide { ColorUp, ColorDown }

	/// <summary>
	/// Read from XML by member name through Enum.Parse, so renaming a member breaks reading
	/// existing files.
	/// </summary>
	public enum DimReference
	{
		/// <summary>
		///     use default reference type in conjunction with a profile type, used for a means of validation, not switching
		/// </summary>
		Default = 0, //use default reference type
		
		/// <summary>
		///     distance is measured from the profile's bend outer side
		/// </summary>
		Outer = 1, //reference is outer side of bend

		/// <summary>
		///     distance is measured from the profile's bend inner side
		/// </summary>
		Inner = 2, //reference is inner of bend
		
		/// <summary>
		///     distance is measured from the profile's A point
		/// </summary>
		Simplified = 3,

		/// <summary>
		///     distance is measured from the center line of the sheet
		/// </summary>
		Center = 4,

		Bock = 5
	}
}
