using System.ComponentModel;
using System.Runtime.Serialization;

namespace Seltevik.Core.Data.Import.Variobend
{
	/// <summary>
	/// Fields are serialized by name, so renaming a private field breaks reading stored profiles.
	/// </summary>
	[Serializable]
	public class ProfilKante : ProfilAbschnitt
	{
		private float winkel;
		/// <summary>
		/// Older data lacks these; they then stay zero or false, so FalzMode becomes Standard.
		/// </summary>
		[OptionalField] private FalzMode falzMode;
		[OptionalField] private bool isPressing;
		[OptionalField] private bool isWaterFold;
		[OptionalField] private bool isWaterFoldEnding;
		[OptionalField] private bool isWaterFoldStarting;

		/// <summary>
		/// Length fields from older data. After deserializing they only feed the BackGauge that
		/// FixVersionMissmatches builds.
		/// </summary>
		private float laenge;
		private float laengeRechts;
		private float laengeLinks;
		private int velocity;

		/// <summary>
		///     Gets or sets the direction of a falz.
		/// </summary>
		/// <value>The falz mode.</value>
		public FalzMode FalzMode
		{
			get => falzMode;
			set => falzMode = value;
		}

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="ProfilKante" /> is pressing.
		/// </summary>
		/// <value><c>true</c> if pressing; otherwise, <c>false</c>.</value>
		public bool IsPressing
		{
			get => isPressing;
			set => isPressing = value;
		}

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="ProfilKante" /> is waterfold.
		/// </summary>
		/// <value><c>true</c> if waterfold; otherwise, <c>false</c>.</value>
		public bool IsWaterFold
		{
			get => isWaterFold;
			set => isWaterFold = value;
		}

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="ProfilKante" /> is waterfold ending.
		/// </summary>
		/// <value><c>true</c> if waterfold ending; otherwise, <c>false</c>.</value>
		public bool IsWaterFoldEnding
		{
			get => isWaterFoldEnding;
			set => isWaterFoldEnding = value;
		}

		/// <summary>
		///     Gets or sets a value indicating whether this <see cref="ProfilKante" /> is waterfold starting.
		/// </summary>
		/// <value><c>true</c> if waterfold starting; otherwise, <c>false</c>.</value>
		public bool IsWaterFoldStarting
		{
			get => isWaterFoldStarting;
			set => isWaterFoldStarting = value;
		}

		/// <summary>
		///     Gets or sets the right length of a <see cref="ProfilKante" />.
		/// </summary>
		/// <value>The right distance to the backgauge.</value>
		[Browsable(false)]
		[Obsolete("Use BackGauge")]
		public float LaengeRechts
		{
			get => laengeRechts;
			set => laengeRechts = value;
		}

		/// <summary>
		///     Gets or sets the left length of a ProfilKante.
		/// </summary>
		/// <value>The left distance to the backgauge.</value>
		[Browsable(false)]
		[Obsolete("Use BackGauge")]
		public float LaengeLinks
		{
			get => laengeLinks;
			set => laengeLinks = value;
		}

		/// <summary>
		///     Gets or sets the length of a ProfilKante.
		/// </summary>
		/// <value>The distance to the backgauge.</value>
		[Browsable(false)]
		[Obsolete("Use BackGauge")]
		public float Laenge
		{
			get => laenge;
			set => laenge = value;
		}

		/// <summary>
		///     Gets or sets the angle of the bend edge (90° = B, 135 = B2 )
		/// </summary>
		/// <value>The angle.</value>
		public float Winkel
		{
			get => winkel;
			set => winkel = value;
		}

		/// <summary>
		/// Gets or sets the velocity of the sheet on the Edge.
		/// </summary>
		public new int Velocity
		{
			get => velocity;
			set => velocity = value;
		}

		public bool Emboss { get; set; }

		public int EmbossID { get; set; }

		/// <summary>
		/// Every public constructor sets this. Data stored without it gets one built from
		/// LaengeRechts after deserializing.
		/// </summary>
		public BackGauge BackGauge { get; private set; }

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="angle">The angle.</param>
		/// <param name="backGauge"></param>
		public ProfilKante ( float angle, BackGauge backGauge ) : this ( angle )
		{
			BackGauge = backGauge;
		}


		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="angle">The angle.</param>
		public ProfilKante ( float angle, float length ) : this ( angle )
		{
			BackGauge = new BackGauge ( length );
		}


		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="angle">The angle.</param>
		private ProfilKante ( float angle ) : base ( ProfilAbschnittArt.BIEGEKANTE )
		{
			Winkel = angle;
		}

		public override string ToString ()
		{
			return $"ProfilKante: Winkel={Winkel}, Länge={BackGauge}, IsPressing={IsPressing}, FalzMode={FalzMode}, IsWaterfold={IsWaterFold}, Emboss={Emboss}, EmbossID={EmbossID}, Konizität={Konizität}, KonizitätTeilstück={KonizitätTeilStueck}, Biegereihenfolge1/2={Biegereihenfolge1}/{Biegereihenfolge2}";
		}

		/// <summary>
		/// Runs after all fields are read. When both side lengths are zero, both take Laenge; for
		/// example, Laenge 120 gives left 120 and right 120. A missing BackGauge is then built from
		/// the right length, so this order matters.
		/// </summary>
		[OnDeserialized]
		private void FixVersionMissmatches ( StreamingContext sc )
		{
			if ( laengeRechts == 0 && laengeLinks == 0 )
				LaengeLinks = LaengeRechts = Laenge;
			// ReSharper disable once CSharpWarnings::CS0618
			if (BackGauge==null) BackGauge = new BackGauge(LaengeRechts);
		}
	}
}
