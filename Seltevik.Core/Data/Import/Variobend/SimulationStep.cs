/*
 * Represents one bending, pressing or cutting step of a loaded profile. Every step checks its
 * number against the static OriginalProfile, so that property must be set before any instance is
 * created. The cached rotated, flipped and flipped-and-rotated profiles are static too, so all
 * steps share them. Rotate and TurnOver toggle the step's orientation, reset the back-gauge
 * section index to -1 and regenerate the step profile. The AnschlagSectionIndex getter recomputes
 * that index lazily whenever it finds -1.
 */
using System.Diagnostics;
using Seltevik.Core.Data.Import.Variobend;

namespace Seltevik.Core.Data.Import.Variobend
{
	#region SimulationStep

	[Serializable]
	public class SimulationStep
	{
		/// <summary>
		/// These static caches are shared by all instances; the constructor drops the references,
		/// and ReComputeSimulationStep disposes them.
		/// </summary>
		[NonSerialized] private static Profil s_flippedAndRotatedProfile;
		[NonSerialized] private static Profil s_flippedProfile;
		[NonSerialized] private static Profil s_rotatedProfile;
		private int m_anschlagSectionIndex;
		private int m_klemmPunkt;
		private bool m_rollStep;
		private bool m_emboss;
		private bool m_autoRotatedOrTurnedOver;

		public static Profil OriginalProfile { get; set; }

		public int ActualBendAngleOrCutNumber { get; private set; }

		public int Klemmpunkt
		{
			get => m_klemmPunkt;
			// Clamps into 0..3, so 5 is stored as 3 and -1 as 0.
			set
			{
				if (value > 3) m_klemmPunkt = 3;
				else if (value < 0) m_klemmPunkt = 0;
				else m_klemmPunkt = value;
			}
		}

		//indicates the index of the related ProfilAbschnitt of actual bending or cutting step
		public int ActualBendOrCutSectionIndex
		{
			get
			{
				const int retVal = 0;
				return retVal;
			}
		}

		public int AnschlagSectionIndex
		{
			// The index is recomputed when it is -1 (set by the constructor, Rotate and TurnOver)
			// or in Rollformer mode, where a stored value is replaced on every read. Bending
			// profiles take the index from CalculateDepthStops, and cutting profiles use the last
			// section. Any other profile type keeps the stored value.
			get
			{
				if (m_anschlagSectionIndex == -1 || FalzMode == FalzMode.Rollformer)
				{
					if (SimulationStepProfile.ProfileType == ProfileType.BendingProfile)
					{
						int depthStopIndex;
						CalculateDepthStops(true, out depthStopIndex);
						m_anschlagSectionIndex = depthStopIndex;
					}
					else if (SimulationStepProfile.ProfileType == ProfileType.CuttingProfile)
					{
						m_anschlagSectionIndex = SimulationStepProfile.Count - 1;
					}
				}

				return m_anschlagSectionIndex;
			}

			// The value is clamped between ActualBendOrCutSectionIndex and the last section: with
			// 5 sections, 9 becomes 4 and -2 becomes 0.
			set => this.m_anschlagSectionIndex = Math.Max(this.ActualBendOrCutSectionIndex,
				Math.Min(value, SimulationStepProfile.Count - 1));
		}


		public FalzMode FalzMode { get; private set; }

		public bool IsLongerPartInsideMachine => false;

		public bool IsNormalPressStep => false;

		public bool IsPressStep { get; private set; }

		public float OWauf { get; set; }

		public float OWzu { get; private set; }

		public float Ta_Falz { get; private set; }

		public bool RotationHandling { get; private set; }

		public Profil SimulationStepProfile { get; private set; }

		public Profil SimulationStepProfileBeforeBending { get; set; }

		public SimulationStepType SimulationStepType { get; private set; }

		public bool TurnedOverHandling { get; private set; }

		public float Winkel { get; private set; }

		public bool CalculateOffsets { get; set; }

		public bool IsDW { get; set; }

		public bool InitialCalcOffsets { set; get; }

		public bool Rotated { get; private set; }

		public bool TurnedOver { get; private set; }

		public int Pressure { get; set; }

		public int Velocity { get; set; }

		public int SheetLength => -1;

		public int ZeroPointOffset => OriginalProfile.ZeroPointOffset;

		public BackGauge BackGauge { get; private set; }

		protected Profil OperatingProfile => OriginalProfile;

		/// <summary>
		/// Valid numbers for bending profiles run from 0 to NofBendingPressingSteps, plus one more
		/// if Schneiden is set; for cutting profiles they run to Count - 1. For example, 4 steps
		/// with Schneiden allow 0..5. Each failure calls Debugger.Break before throwing.
		/// </summary>
		public SimulationStep(int bendAngleNumber)
		{
			if (SimulationStep.OriginalProfile == null)
			{
				Debugger.Break();
				throw new ArgumentNullException("OriginalProfile", "errProfilNichtGeladen");
			}

			if (bendAngleNumber < 0)
			{
				Debugger.Break();
				throw new ArgumentException("errMinimumUngueltig", "bendAngleNumber");
			}

			if (OriginalProfile.ProfileType == ProfileType.BendingProfile)
			{
				if (bendAngleNumber > OriginalProfile.NofBendingPressingSteps + (OriginalProfile.Schneiden ? 1 : 0))
				{
					Debugger.Break();
					throw new ArgumentException("errMaximumUngueltig", "bendAngleNumber");
				}
			}
			else if (OriginalProfile.ProfileType == ProfileType.CuttingProfile)
			{
				if (bendAngleNumber > OriginalProfile.Count - 1)
				{
					Debugger.Break();
					throw new ArgumentException("errMaximumUngueltig", "bendAngleNumber");
				}
			}

			// Resets the shared caches, and -1 makes the first read of AnschlagSectionIndex
			// compute the index.
			s_rotatedProfile = null;
			s_flippedProfile = null;
			s_flippedAndRotatedProfile = null;

			this.m_anschlagSectionIndex = -1;

			ActualBendAngleOrCutNumber = bendAngleNumber;

			// This goes through the setter, so the clamp applies. The step profile is generated
			// only after the number and clamp point are set.
			Klemmpunkt = 2;
			GenerateSimulationStepProfile();
		}

		public float GetLengthOutsideTheMachine()
		{
			const float lengthOutOfMachine = 0.0f;
			return lengthOutOfMachine;
		}

		public float GetLengthInsideTheMachine()
		{
			const float lengthInMachine = 0.0f;
			return lengthInMachine;
		}

		public float GetAutoTurningOffset()
		{
			const float autoTurnOffset = 0.0f;
			return autoTurnOffset;
		}

		/// <summary>
		/// Recalculate the <see cref="SimulationStepProfile"/>.
		/// The rotated and the flipped part are cleared from previous data.
		/// </summary>
		public void ReComputeSimulationStep()
		{
			// The caches are static, so this disposes them for every step, not only this one.
			if (s_rotatedProfile != null)
			{
				s_rotatedProfile.Dispose();
				s_rotatedProfile = null;
			}

			if (s_flippedProfile != null)
			{
				s_flippedProfile.Dispose();
				s_flippedProfile = null;
			}

			if (s_flippedAndRotatedProfile != null)
			{
				s_flippedAndRotatedProfile.Dispose();
				s_flippedAndRotatedProfile = null;
			}

			GenerateSimulationStepProfile();
		}

		/// <summary>
		/// RotationHandling flips only when actualizeHandling is true, so a call with false changes
		/// Rotated without changing it. Rotated always flips, and the section index is reset before
		/// the profile is regenerated.
		/// </summary>
		public void Rotate(bool actualizeHandling = true, bool automatic = false)
		{
			if (actualizeHandling)
			{
				RotationHandling = !RotationHandling;
			}

			m_autoRotatedOrTurnedOver = automatic;
			Rotated = !Rotated;
			this.m_anschlagSectionIndex = -1;
			GenerateSimulationStepProfile();
		}

		public void TurnOver(bool actualizeHandling = true, bool automatic = false)
		{
			// Cutting profiles are ignored: no flag changes and nothing is regenerated.
			if (OriginalProfile.ProfileType == ProfileType.BendingProfile)
			{
				if (actualizeHandling)
				{
					TurnedOverHandling = !TurnedOverHandling;
				}

				m_autoRotatedOrTurnedOver = automatic;
				TurnedOver = !TurnedOver;
				this.m_anschlagSectionIndex = -1;
				GenerateSimulationStepProfile();
			}
		}

		public int CheckIfGaugesAreInsideMachineRange(int zeroPointOffset)
		{
			const int retVal = 0;
			return retVal;
		}

		public float AnschlagIncrementsToMillimeter(int increments)
		{
			const float realMillimeters = 0.0f;
			return realMillimeters;
		}


		public bool ChecktIfAutomaticTurningIsPossible()
		{
			return false;
		}

		/// <summary>
		/// Fills seven positions with -1 and reports index 0 through depthStopIndex;
		/// calculateSuggestion does not change the result.
		/// </summary>
		private List<float> CalculateDepthStops(bool calculateSuggestion, out int depthStopIndex)
		{
			var m_backGaugePositions = new List<float>([-1.0f, -1.0f, -1.0f, -1.0f, -1.0f, -1.0f, -1.0f]);
			depthStopIndex = 0;

			return m_backGaugePositions;
		}

		private void GenerateSimulationStepProfile()
		{
		}

		private void SetBendCorrection()
		{
		}

		private List<float> GetBackGaugePositions(Profil profile)
		{
			var ProfilePositions = new List<float>([-1.0f, -1.0f, -1.0f, -1.0f, -1.0f, -1.0f, -1.0f]);

			return ProfilePositions;
		}

		private void GenerateSimulationStepProfileBeforeBending()
		{
		}

		private void GetTAFalzFromActualEdge()
		{
		}

		private float GetWaterfoldOffset()
		{
			const float offset = 0.0f;
			return offset;
		}

		private bool IsWaterFold()
		{
			return false;
		}

		private BackGauge CalculateBackGaugeLengths()
		{
			// Builds a BackGauge from the seven positions returned by CalculateDepthStops; the
			// reported index is discarded.
			var backGaugePositions = CalculateDepthStops(false, out var depthStopIndex);
			var bg = new BackGauge(backGaugePositions);
			return bg;
		}

		private enum TransformationType
		{
			TurnOver = 0,
			Rotate = 1,
			TurnOverAndRotate = 2
		}
	}

	#endregion
}
