/*
 * Kinds of command step, from moves and bends to cuts, flips and hems; the enum is marked
 * Serializable.
 */
using System;

namespace Seltevik.App.Core
{
    [Serializable]
    public enum CommandStepType
    {
        Move = 0,
        Bend = 1,
        Press = 2,
        Pinch = 3,
        Cut = 4,
        Flip = 5,
        Rotate = 6,
        FlipRotate = 7,
        ManualPress = 8,
        SR_Bend = 9,
        RadiusBend = 10,
        PressReLoad = 11,
        SmartHem = 12
    }
}
