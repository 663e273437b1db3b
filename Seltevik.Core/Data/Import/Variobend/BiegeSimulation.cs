/*
 * Keeps an ordered list of simulation steps and applies rotations and turn-overs that spread from
 * a chosen step to the steps after it. When OriginalProfile.IsMultiPartConicity is set, the list
 * is treated as NumberOfPiecesToManufacture equal blocks, and a change spreads only to the end of
 * the chosen step's block. HasToActualizeHandling decides whether the chosen step's own handling
 * is updated. RotateSimulationStep also toggles InitialCalcOffsets when one of the first steps is
 * rotated. The private handling-rule methods rotate and turn over the first bending step, based on
 * its Winkel and IsLongerPartInsideMachine.
 */
using System.Xml.Serialization;

namespace Seltevik.Core.Data.Import.Variobend
{

    [Serializable]
    public class BiegeSimulation
    {
        private ProfileType m_profileType;
        /// <summary>
        /// Subtracted from 1 to locate the first bending step: 0 points at step 1 and 1 points at
        /// step 0.
        /// </summary>
        private int m_firstBendingStepOffset;
        private List<SimulationStep> m_simulationSteps = new List<SimulationStep>();
        private Profil m_serializedOriginalProfile;

        public BiegeSimulation()
        {
        }

        /// <summary>
        /// Gets overall count of simulationsteps, including press and closing steps
        /// </summary>
        public int Count
        {
            get
            {
                return m_simulationSteps.Count;
            }
        }

        public SimulationStep this[int index]
        {
            get
            {
                // An out-of-range index returns null instead of throwing, unlike the list exposed
                // by SimulationSteps.
                if (0 <= index && index < Count)
                {
                    return m_simulationSteps[index];
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets number of all simulationsteps, which contains a bendings or press action
        /// </summary>
        public int NofBendingPressingSimulationSteps
        {
            get
            {
                // A cutting profile counts no steps at all. Otherwise only Bend, Press, Emboss and
                // Roll steps count, so Cut steps and any other types are left out.
                if (m_profileType == ProfileType.CuttingProfile)
                {
                    return 0;
                }
                else
                    return
                        (from SimulationStep simulationStep
                         in m_simulationSteps
                         where simulationStep.SimulationStepType == SimulationStepType.Bend ||
                                   simulationStep.SimulationStepType == SimulationStepType.Press ||
                                   simulationStep.SimulationStepType == SimulationStepType.Emboss ||
                                   simulationStep.SimulationStepType == SimulationStepType.Roll
                         select simulationStep).Count();
            }
        }

        public Profil OriginalProfile
        {
            get { return m_serializedOriginalProfile; }
            private set { m_serializedOriginalProfile = value; }
        }

        public List<SimulationStep> SimulationSteps
        {
            get
            {
                // Returns the internal list itself, so callers that add or remove steps through it
                // change this simulation directly.
                return m_simulationSteps;
            }
        }

        public void Add(SimulationStep neuerSchritt)
        {
            m_simulationSteps.Add(neuerSchritt);
        }

        public bool ContainsRotation()
        {
            // True as soon as any step has RotationHandling set; an empty list gives false.
            foreach (SimulationStep step in m_simulationSteps)
                if (step.RotationHandling)
                    return true;

            return false;
        }


        public bool ContainsRotationAtFirstStep()
        {
            if (m_simulationSteps.Count > 0)
            {
                // When step 0 is a Cut step, Rotated on either step 0 or step 1 counts; a list
                // holding only that Cut step checks step 0 alone.
                if (m_simulationSteps[0].SimulationStepType == SimulationStepType.Cut)
                    return m_simulationSteps[0].Rotated || (m_simulationSteps.Count > 1 && m_simulationSteps[1].Rotated);
                else
                    return m_simulationSteps[0].Rotated;
            }
            else
                return false;
        }


        public void RotateSimulationStep(int index, bool actualizeHandling = true, bool automatic = false, bool fromApplyHandlingRules = false)
        {
            // rotate this step
            actualizeHandling = HasToActualizeHandling(index);
            // The handling flag for the chosen step comes from HasToActualizeHandling(index),
            // assigned over the parameter just above. All following steps are rotated with false.
            m_simulationSteps[index].Rotate(actualizeHandling, automatic);

            // rotate the next steps
            if (OriginalProfile.IsMultiPartConicity)
            {
                // Integer division gives the block size; for example, 12 steps and 3 pieces give 4
                // steps per block.
                int nofStepsPerPart = m_simulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture;

                // e is the end of the block containing index. With 4 steps per block and index 5,
                // e = 5 + (4 - 5 % 4) = 8, so steps 6 and 7 are rotated.
                for (int i = (index + 1), e = index + (nofStepsPerPart - (index % nofStepsPerPart)); i < e; ++i)
                {
                    m_simulationSteps[i].Rotate(false, automatic);
                }
            }
            else
            {
                // Without multi-part conicity, every later step in the list is rotated as well.
                for (int i = index + 1; i < m_simulationSteps.Count; ++i)
                    m_simulationSteps[i].Rotate(false, automatic);
            }




            // Calls from the handling rules pass true here, and this method then leaves
            // InitialCalcOffsets alone.
            if (!fromApplyHandlingRules)
            {
                // With a leading Cut step, rotating index 0 or 1 triggers the toggle; without one,
                // only index 0 does. The flags are toggled rather than set, so rotating the same
                // step twice restores them.
                bool withOffsetCutting = m_simulationSteps[0].SimulationStepType == SimulationStepType.Cut;
                if (withOffsetCutting)
                {
                    //correction of z-value betw. unrotated and rotated step
                    if ((index == 1) || (index == 0))
                    {
                        if (OriginalProfile.IsMultiPartConicity)
                        {
                            // In multi-part mode the toggle runs from index to the end of the
                            // first block, Count / NumberOfPiecesToManufacture, which contains
                            // both trigger indices.
                            for (int i = index; i < m_simulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture; ++i)
                                m_simulationSteps[i].InitialCalcOffsets = !m_simulationSteps[i].InitialCalcOffsets;
                        }
                        else
                        {
                            for (int i = index; i < m_simulationSteps.Count; ++i)
                                m_simulationSteps[i].InitialCalcOffsets = !m_simulationSteps[i].InitialCalcOffsets;
                        }
                    }
                }
                else
                {
                    //correction of z-value betw. unrotated and rotated step
                    if (index == 0)
                    {
                        if (OriginalProfile.IsMultiPartConicity)
                        {
                            for (int i = index; i < m_simulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture; ++i)
                                m_simulationSteps[i].InitialCalcOffsets = !m_simulationSteps[i].InitialCalcOffsets;
                        }
                        else
                        {
                            for (int i = index; i < m_simulationSteps.Count; ++i)
                                m_simulationSteps[i].InitialCalcOffsets = !m_simulationSteps[i].InitialCalcOffsets;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// The flag used for this step comes from HasToActualizeHandling, assigned over the
        /// parameter. The turn-over then spreads to later steps or to the block end exactly as in
        /// RotateSimulationStep, but InitialCalcOffsets is never touched.
        /// </summary>
        public void TurnOverSimulationStep(int index, bool actualizeHandling = true, bool automatic = false)
        {
            // turn over this step
            actualizeHandling = HasToActualizeHandling(index);
            m_simulationSteps[index].TurnOver(actualizeHandling, automatic);
            if (OriginalProfile.IsMultiPartConicity)
            {
                int nofStepsPerPart = m_simulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture;

                for (int i = (index + 1), e = index + (nofStepsPerPart - (index % nofStepsPerPart)); i < e; ++i)
                {
                    m_simulationSteps[i].TurnOver(false, automatic);
                }
            }
            else
            {
                for (int i = index + 1; i < m_simulationSteps.Count; ++i)
                    m_simulationSteps[i].TurnOver(false, automatic);
            }
        }

        public void CreateBiegeSimulation(Profil profile, bool applyHandlingRules = true, bool reuseSimulation = true)
        {

        }

        private bool HasToActualizeHandling(int index)
        {
            // Returns false for step 0 when its profile is bending or cutting, and for step 1 when
            // step 1 is bending and step 0 is cutting. In multi-part mode it also returns false
            // for the second step of each block; every other index gives true.
            if (((index == 1) && (m_simulationSteps[1].SimulationStepProfile.ProfileType == ProfileType.BendingProfile)
                    && (m_simulationSteps[0].SimulationStepProfile.ProfileType == ProfileType.CuttingProfile))
                || ((index == 0) && (m_simulationSteps[0].SimulationStepProfile.ProfileType == ProfileType.BendingProfile))
                || ((index == 0) && (m_simulationSteps[0].SimulationStepProfile.ProfileType == ProfileType.CuttingProfile)))
                return false;

            if (OriginalProfile.IsMultiPartConicity)
            {
                // offSet is the start of the block containing index, evaluated left to right. With
                // 12 steps and 3 pieces, index 9 gives 9 / 4 * 12 / 3 = 2 * 12 / 3 = 8, so index 9
                // returns false.
                int offSet = index / (m_simulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture) * m_simulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture;
                if (index == offSet + 1)
                    return false;
            }
            return true;
        }

        private bool ReComputeSimulationSteps(Profil profile)
        {
            return true;
        }

        private void AdjustWaterFoldOffsets(Profil profile)
        {
        }

        private void InitCalcOffsets(int index = 0)
        {
            // Sets the flag on a run of steps starting at index: Count /
            // NumberOfPiecesToManufacture steps in multi-part mode, otherwise Count steps. index
            // plus that run length must stay within the list.
            for (int i = index; i < ((OriginalProfile.IsMultiPartConicity) ? (SimulationSteps.Count / OriginalProfile.NumberOfPiecesToManufacture) : SimulationSteps.Count) + index; ++i)
                SimulationSteps[i].InitialCalcOffsets = true;
        }

/// <summary>
/// apply Handling rules in a unbendet sheet (first and 2nd bending, np press operation)
/// </summary>
        private void ApplyHandlingRules()
        {
            // Empty lists and cutting profiles are left unchanged. The negative-Winkel check runs
            // first, so the IsLongerPartInsideMachine check below sees the already rotated step
            // and can rotate it once more.
            if (m_simulationSteps.Count == 0 || m_profileType == ProfileType.CuttingProfile)
                return;

            // check 1st bending, if it's a negaive move step 
            // rotate, turn over and 
            // reate all simulation steps again
            if (m_simulationSteps[1 - m_firstBendingStepOffset].Winkel < 0)
            {
                // A negative Winkel on the first bending step rotates and turns over that step and
                // all later ones. InitialCalcOffsets is then reset to true from step 0, because
                // the rotate call here skips its own toggling.
                RotateSimulationStep(1 - m_firstBendingStepOffset, false, true, true);
                TurnOverSimulationStep(1 - m_firstBendingStepOffset, false, true);
                InitCalcOffsets(0);
            }

            // Überprüfung ob Langteil mit dem ersten Biegeschritt in der Anlage liegt
            if (!m_simulationSteps[1 - m_firstBendingStepOffset].IsLongerPartInsideMachine)
                RotateSimulationStep(1 - m_firstBendingStepOffset, false, true, true);
        }


        /// <summary>
        /// Applies the same rules as ApplyHandlingRules, shifted by stepStartIndex to reach the
        /// first bending step of a later block. For example, with an offset of 0 and stepStartIndex
        /// 4, step 5 is checked.
        /// </summary>
        private void ApplyHandlingRulesExtended(int stepStartIndex)
        {
            if (m_simulationSteps.Count == 0 || m_profileType == ProfileType.CuttingProfile)
                return;

            // check 1st bending, if it's a negaive move step 
            // rotate, turn over and 
            // rate all simulation steps again
            if (m_simulationSteps[1 - m_firstBendingStepOffset + stepStartIndex].Winkel < 0)
            {
                RotateSimulationStep(1 - m_firstBendingStepOffset + stepStartIndex, false, true, true);
                TurnOverSimulationStep(1 - m_firstBendingStepOffset + stepStartIndex, false, true);
                // The reset starts at stepStartIndex; in multi-part mode it covers only that
                // block's steps.
                InitCalcOffsets(stepStartIndex);
            }

            // Überprüfung ob Langteil mit dem ersten Biegeschritt in der Anlage liegt
            if (!m_simulationSteps[1 - m_firstBendingStepOffset + stepStartIndex].IsLongerPartInsideMachine)
                RotateSimulationStep(1 - m_firstBendingStepOffset + stepStartIndex, false, true, true);
        }

        private void ApplyPressingRules(Profil profile)
        {
        }

        private void ApplyPressingRulesExtended(Profil profile, int stepStartIndex)
        {
        }
    }
}
