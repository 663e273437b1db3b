using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Seltevik.Core.Data.Import.Variobend;

/// <summary>
/// A Variobend profile: its sections (edges, embossed arcs, cut edges) in the order of the sheet,
/// stored binary serialized ("Datenspeicher.Profil").
/// </summary>
[Serializable]
public class Profil : IDisposable
{
	private List<ProfilAbschnitt> abschnitte = new List<ProfilAbschnitt>();
	private ProfileType profileType = ProfileType.BendingProfile;

	/// <summary>
	/// When an older stream lacks these fields they are not read. Field initializers do not run on
	/// binary deserialization, so numberOfPiecesToManufacture is then 0, not 1.
	/// </summary>
	[OptionalField] private bool isMultiPartConicity;
	[OptionalField] private int numberOfPiecesToManufacture = 1;
	[OptionalField] private int zeroPointOffset;

	public ProfileType ProfileType => profileType;

	public int Count => abschnitte.Count;

	public ProfilAbschnitt this[int index] => abschnitte[index];

	public bool IsMultiPartConicity => isMultiPartConicity;

	public int NumberOfPiecesToManufacture => numberOfPiecesToManufacture;

	public int ZeroPointOffset => zeroPointOffset;

	/// <summary> Number of the edges bent in a step of the bending order </summary>
	public int NofBendingPressingSteps => abschnitte.Count(a => a.Typ == ProfilAbschnittArt.BIEGEKANTE && a.Biegereihenfolge1 > 0);

	/// <summary> The profile has a cut edge </summary>
	public bool Schneiden => abschnitte.Any(a => a.Typ == ProfilAbschnittArt.SCHNITTKANTE);

	public static Profil Deserialize ( string fileName )
	{
		using var stream = File.OpenRead ( fileName );
		var formatter = new BinaryFormatter { Binder = new MySerializationBinder () };
		return (Profil)formatter.Deserialize ( stream );
	}

	/// <summary>
	/// Only clears the section list; the profile stays usable but empty.
	/// </summary>
	public void Dispose ()
	{
		abschnitte.Clear ();
	}
}
