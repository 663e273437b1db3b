/*
 * Serializable machine settings: gripper and cutter flags, a zero point offset and a bend
 * correction.
 */
using System;

namespace Seltevik.Core.Data
{
    [Serializable]
    public class ProfileMachineData
    {
        public Boolean Gripper { get; set; }
        public Boolean Cutter { get; set; }
        public double ZeroPointOffset { get; set; }

        public double BendCorrection { get; set; }
    }
}
