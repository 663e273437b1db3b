namespace Seltevik.Core.Data.Import
{
	/// <summary>
	/// The possible import types at the Variobend.
	/// </summary>
	public enum ProfileImportType
	{
		/// <summary>
		/// The Bendex import type.
		/// </summary>
		/// <remarks>
		/// Bendex files (<see cref="System.IO.File"/> with file extension "*.bxp").
		/// </remarks>
		Bendex = 0,

		/// <summary>
		/// The Variobend import type.
		/// </summary>
		/// <remarks>
		/// Variobend files (<see cref="System.IO.Stream"/> from a Variobend or MachiningCenter).
		/// </remarks>
		Variobend = 1
	}
}
