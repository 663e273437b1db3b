/*
 * A ProfilAbschnitt of type PRAEGEBOGEN storing biegeradius and biegewinkel; the properties read
 * and write these public fields directly.
 */
namespace Seltevik.Core.Data.Import.Variobend;

[Serializable]
public class ProfilBogen : ProfilAbschnitt
{
	public float biegeradius = 0.0f;
	public float biegewinkel = 0.0f;

	public ProfilBogen ( float Biegeradius, float Biegewinkel ) : base ( ProfilAbschnittArt.PRAEGEBOGEN )
	{
		biegeradius  = Biegeradius;
		biegewinkel = Biegewinkel;
	}

	public float Biegeradius
	{
		get => biegeradius;
		set => biegeradius = value;
	}

	public float Biegewinkel
	{
		get => biegewinkel;
		set => biegewinkel = value;
	}
}
