/*
 * A ProfilAbschnitt of type SCHNITTKANTE whose BackGauge is either passed in or built from a
 * single length.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Seltevik.Core.Data.Import.Variobend
{
	[Serializable]
	internal class SchnittKante : ProfilAbschnitt
	{
		public SchnittKante(BackGauge backGauge) : base(ProfilAbschnittArt.SCHNITTKANTE)
		{
			this.BackGauge = backGauge;

		}

		public SchnittKante(float length) : base(ProfilAbschnittArt.SCHNITTKANTE)
		{
			this.BackGauge = new BackGauge(length);
		}

		[Browsable(false)]
		[Obsolete("Use BackGauge")]
		public float DistanzRechts { get; set; }

		[Browsable(false)]
		[Obsolete("Use BackGauge")]
		public float DistanzLinks { get; set; }

		public float Winkel { get; set; }

		public BackGauge BackGauge { get; private set; }

        public override string ToString()
		{
			return $"SchnittKante: Winkel={Winkel}, Länge={BackGauge}, Konizität={Konizität}, KonizitätTeilstück={KonizitätTeilStueck}, Biegereihenfolge1/2={Biegereihenfolge1}/{Biegereihenfolge2}";
		}

		/// <summary>
		/// Streams that carry no BackGauge get one built from the obsolete DistanzRechts;
		/// DistanzLinks plays no part in this.
		/// </summary>
		[OnDeserialized]
		private void FixVersionMissmatches(StreamingContext sc)
		{
			// ReSharper disable once CSharpWarnings::CS0618
			if (BackGauge == null) BackGauge = new BackGauge(DistanzRechts);
		}

	}
}
