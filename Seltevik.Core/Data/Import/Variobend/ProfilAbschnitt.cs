/*
 * Serializable base for one section of a profile, holding its type, bending order, cone and
 * correction values and velocity.
 */
using System.Runtime.Serialization;

namespace Seltevik.Core.Data.Import.Variobend;

[Serializable]
public class ProfilAbschnitt
{
	public ProfilAbschnittArt typ = ProfilAbschnittArt.BIEGEKANTE;

	/// <summary>
	/// Fields marked OptionalField may be missing from older streams and then keep their default
	/// values.
	/// </summary>
	[OptionalField] public int Biegereihenfolge1;
	[OptionalField] public int Biegereihenfolge2;

	[OptionalField] public float OWauf;
	[OptionalField] public float OWzu;

	[OptionalField] public float Konizität;
	[OptionalField] public float KonizitätTeilStueck;

	[OptionalField] public float TaFalz;

	[OptionalField] public float BiegeKorrektur;

	[OptionalField] public int Velocity;

	public ProfilAbschnitt ( ProfilAbschnittArt Typ )
	{
		typ = Typ;
	}

	public ProfilAbschnitt () { }

	public ProfilAbschnitt ( SerializationInfo info, StreamingContext context ) { }

	public ProfilAbschnittArt Typ => typ;
}
