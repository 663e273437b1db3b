/*
 * Gripper command emboss, whose type list holds fourteen doubles. The parameterless form declares
 * all fourteen, so text input must supply every slot. The five-value constructor fills the first
 * ten slots with one position. The last four slots take target position, speed, target and
 * position speed.
 */
using Seltevik.PLC;
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    public class CommandGripperEmboss : Command
    {
        public CommandGripperEmboss()
            : base("emboss", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_emboss;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
        }


        public CommandGripperEmboss(double position, double targetposition, double speed, double target, double positionspeed)
            : base("emboss", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_emboss;
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));
            RequiredParamTypeList.Add(typeof(double));

            // Ten identical copies of position come first, then the four single values. For
            // position 3, targetposition 8, speed 20, target 1.5 and positionspeed 10 the array is
            // ten 3s followed by 8, 20, 1.5, 10. That gives fourteen entries, matching the
            // fourteen declared types.
            SetCommandParam(new object[] { position, position, position, position, position, position, position, position, position, position, targetposition, speed,target, positionspeed });
        }
    }
}
