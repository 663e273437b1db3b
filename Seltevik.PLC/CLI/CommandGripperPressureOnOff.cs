/*
 * Gripper command pressure_onoff with one bool. The class is internal rather than public. The bool
 * constructor also clears IsBlocking, which the parameterless form leaves at the base setting.
 */
using Seltevik.PLC.CLI;

namespace Seltevik.PLC.CLI

{
    class CommandGripperPressureOnOff : Command
    {
        public CommandGripperPressureOnOff()
            : base("pressure_onoff", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_pressure_onoff;
            RequiredParamTypeList.Add(typeof(bool));
        }

        public CommandGripperPressureOnOff(bool off )
            : base("pressure_onoff", "gripper")
        {
            PlcCommand.ID = CommandID.gripper_pressure_onoff;
            RequiredParamTypeList.Add(typeof(bool));
            IsBlocking = false;
            SetCommandParam(new object[] { off});
        }
    }
}
