namespace Seltevik.Core.Data.Import.Variobend;

/// <summary>
/// Stored profile data keeps these as numbers, and the binder maps the stored FalzMode type name
/// onto this enum, so the explicit values must not change.
/// </summary>
public enum FalzMode
{
	Standard = 0,
	Sync = 1,
	Rollformer = 2,
	Waterfold = 3
}

public enum KonizitaetArt
{
	KEINE,
	PROFIL_KONISCH,
	ELEMENT_KONISCH
}

/// <summary>
/// Members take 0, 1, 2 in declaration order, and stored sections hold that number; reordering
/// changes what older data reads as.
/// </summary>
public enum ProfilAbschnittArt
{
	BIEGEKANTE,
	PRAEGEBOGEN,
	SCHNITTKANTE
}

public enum ProfileItemType
{
	Edge,
	Vertex
}

/// <summary>
/// Denotes the type of the given profile,
/// this is used to determine how the profile is stored in different legacy objects
/// and how to deal with it in general (Bending or Cutting profile type).
/// </summary>
public enum ProfileType
{
	/// <summary>
	/// A default profile, may it have bends, punches or not. It has a backgauge and gets manipulated by the input grid.
	/// </summary>
	BendingProfile = 0,

	/// <summary>
	/// A profile only for cutting, no bends, and the backgauges and input grid are not used.
	/// </summary>
	CuttingProfile = 1
}

public enum SimulationStepType
{
	Bend = 0, //step is a pure bending step
	Press = 1, //step is a pure pressing step
	Cut = 2, //step is a pure cut step
	Emboss = 3, //step is a pure embossing step
	Roll = 4, //step is a pure rolling step, File may contain rolling or pressing steps, see SimulationStep.IsPressStep
	Undefined = 5 //step has not been calculated jet
}
