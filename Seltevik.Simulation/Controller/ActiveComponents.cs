/*
 * Lists the simulation values that parts subscribe to, with fixed numeric values, together with
 * the kinds of message.
 */
using Seltevik.Simulation.Util;

namespace Seltevik.Simulation.Controller
{
    public enum ActiveComponents
    { 
        TorsionMotor = 0,
        VirtualClampingMotor = 1,
        ClampingDistance = 2,
        OpenGripper = 3,
        GripperPosition1 = 4,
        GripperPosition2 = 5,
        GripperPosition3 = 6,
        UpperWedgePosition = 7,
        UpperBendingbeamPosition = 8,
        LowerWedgePosition = 9,
        LowerBendingbeamPosition = 10,
        TablePosition = 11,
        CutterPosition = 12,
        UpperBendAngle = 13,
        LowerBendAngle = 14,
    }

    public enum MessageType
    {
        ValueChanged,
        OperatorCommand,
    }
}
