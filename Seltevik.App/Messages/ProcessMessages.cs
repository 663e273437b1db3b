/*
 * Messages for running a profile on the machine: one carries a machine state and/or a profile, one
 * reports success, and one carries process status data.
 */
using Seltevik.App.Core;
using Seltevik.PLC.Data;
using Profile = Seltevik.App.Core.Profile;

namespace Seltevik.App.Messages
{
    public class ProcessExecuteMessage
    {
        public MainMachineState State { get; set; }
        public Profile Profile { get; set; }

        /// <summary>
        /// A profile-only request gets the state MainMachineState.UNKNOWN.
        /// </summary>
        public ProcessExecuteMessage(Profile p)
        {
            State = MainMachineState.UNKNOWN;
            Profile = p;
        }

        /// <summary>
        /// A state-only request leaves Profile null, so receivers must check for it.
        /// </summary>
        public ProcessExecuteMessage(MainMachineState s)
        {
            State = s;
            Profile = null;
        }

        public ProcessExecuteMessage(MainMachineState s, Profile p)
        {
            State = s;
            Profile = p;
        }
    }

    public class ProcessFinishedMessage
    {
        public bool Success { get; set; }

        /// <summary>
        /// Success defaults to true when no argument is given.
        /// </summary>
        public ProcessFinishedMessage(bool success = true)
        {
            Success = success;
        }
    }

    #region Processing Message

    public class ProcessingStateChangedMessage
    {
        public ProcessStatusData Data { get; private set; }

        public ProcessingStateChangedMessage(ProcessStatusData data)
        {
            // Keeps the object returned by data.Clone() rather than the argument itself; a null
            // data throws NullReferenceException here.
            Data = (ProcessStatusData) data.Clone();
        }
    }

    #endregion
}
