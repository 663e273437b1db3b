/*
 * Queues commands for the PLC and hands them over one at a time through a flag handshake on
 * global.Command. It then matches each command's Magic against the Busy and Error flags reported
 * in three MAIN command structures to detect completion. SendCommand queues without waiting, while
 * ExecuteCommand also blocks; both register a wait handle under the Magic, and the completion
 * handler sets that handle. ThreadLoop sends only while the PLC reports fewer than 10 queued
 * commands. The class also relays HMI requests as UserAction and process state as
 * ProcessingStateChanged, and writes whole programs to global.Process.CurrentProgram.
 */
using Seltevik.Core;
using Seltevik.PLC.Data;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Seltevik.PLC.CLI
{
    public class CommandController : ThreadBase
    {
        /// <summary>
        /// Raised only for HMI requests with ID hmi_table or hmi_user_action; other IDs are logged
        /// and dropped.
        /// </summary>
        public event EventHandler<CommandEventArgs> UserAction;
        protected virtual void OnUserAction(CommandEventArgs e)
        {
            UserAction?.Invoke(this, e);
        }

        public event EventHandler<ProcessingStateChangedEventArgs> ProcessingStateChanged;
        protected virtual void OnProcessingStateChanged(ProcessingStateChangedEventArgs e)
        {
            ProcessingStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Bounds the idle wait in ThreadLoop to 200 ms; ThreadStopping sets it so the loop reaches
        /// its _keepAlive check without sitting out the delay.
        /// </summary>
        protected ManualResetEvent _wakeUpThread;

        protected bool _keepAlive = true;
        /// <summary>
        /// Guards the send queue, both command dictionaries and _waitHandles, which callers, the
        /// worker loop and PLC change handlers all touch.
        /// </summary>
        protected object lo = new object();

        private Queue<Command> _commandSendQueue;
        /// <summary>
        /// Commands written to the PLC and not yet reported finished, keyed by Magic; a second
        /// entry with the same Magic makes Add throw.
        /// </summary>
        private Dictionary<int, Command> _commandExec;
        /// <summary>
        /// Finished commands waiting for the worker loop to log and drop them.
        /// </summary>
        private Dictionary<int, Command> _commandFinished;

        private PlcObject<CommandData> _commandData;
        private PlcObject<ST_Command> _command;
        private PlcObject<ST_Command> _clampingCommand;
        private PlcObject<ST_Command> _gripperCommand;
        private PlcObject<ST_Command> _tableCommand;
        private PlcObject<ProcessProgram> _processProgram;
        private PlcObject<ProcessStatusData> _processStatusData;

        /// <summary>
        /// Last iCommandCount reported by the PLC; the worker loop holds back sending while it is
        /// 10 or more.
        /// </summary>
        private short _CommandsInQueue = 0;

        /// <summary>
        /// One handle per pending command, keyed by Magic; once an entry is removed on completion,
        /// timeout or release, later reports for that Magic are ignored.
        /// </summary>
        private Dictionary<int, ManualResetEvent> _waitHandles = new Dictionary<int, ManualResetEvent>();
        /// <summary>
        /// Set when the PLC acknowledges a new command with bCommandAdded; reset just before each
        /// send.
        /// </summary>
        private ManualResetEvent _waitCommand;

        public CommandController() : base("CommandController")
        {
            logger = Serilog.Log.ForContext<CommandController>();
            _wakeUpThread = new ManualResetEvent(false);

            _commandData = new PlcObject<CommandData>("global.Command", true);
            _commandData.ValueChanged += _commandData_ValueChanged;
            _waitCommand = new ManualResetEvent(false);

            _command = new PlcObject<ST_Command>("global.HMICommand", true);
            // In read-only mode HMI requests are never subscribed, so UserAction is never raised.
            if (!PLC.Instance.Service.IsReadOnly)
                _command.ValueChanged += _command_ValueChanged;

            // All three MAIN structures share one completion handler; only the Magic a report
            // carries matters, not which structure sent it.
            _clampingCommand = new PlcObject<ST_Command>("MAIN.stClampingCommand", true);
            _clampingCommand.ValueChanged += _mainCommand_ValueChanged;

            _gripperCommand = new PlcObject<ST_Command>("MAIN.stGripperCommand", true);
            _gripperCommand.ValueChanged += _mainCommand_ValueChanged;

            _tableCommand = new PlcObject<ST_Command>("MAIN.stTableCommand", true);
            _tableCommand.ValueChanged += _mainCommand_ValueChanged;


            _processStatusData = new PlcObject<ProcessStatusData>("global.Process.StateData", true);
            _processStatusData.ValueChanged += _processStatusData_ValueChanged;

            _commandSendQueue = new Queue<Command>();
            _commandExec = new Dictionary<int, Command>();
            _commandFinished = new Dictionary<int, Command>();

            _processProgram = new PlcObject<ProcessProgram>("global.Process.CurrentProgram", false);

            // Puts the HMI command structure into its idle state at startup.
            CommandFinished(false);

        }

       

        private void _processStatusData_ValueChanged(object sender, PlcObjectChangedEventArgs<ProcessStatusData> e)
        {
            OnProcessingStateChanged(new ProcessingStateChangedEventArgs(e.Value));
        }

        /// <summary>
        /// Ends an HMI request by clearing Busy and Execute, setting ID to hmi_idle and storing the
        /// error flag, all in one write.
        /// </summary>
        public void CommandFinished(bool error)
        {
            _command.Data.Error = error;
            _command.Data.Busy = false;
            _command.Data.ID = CommandID.hmi_idle;
            _command.Data.Execute = false;
            _command.Write();
        }

        //Indicates finishing of a command sent to the PLC.
        private void _mainCommand_ValueChanged(object sender, PlcObjectChangedEventArgs<ST_Command> e)
        {
            // Magics with no registered handle are ignored, for example after their ExecuteCommand
            // timed out or ReleaseAllCommands ran.
            if (_waitHandles.ContainsKey((int)e.Value.Magic))
            {
                // A report counts as finished when Busy is cleared or Error is raised, so a
                // waiting ExecuteCommand returns true in both cases.
                if (!e.Value.Busy || e.Value.Error)
                {
                    ManualResetEvent wh = _waitHandles[(int)e.Value.Magic];
                    wh.Set();
                    // Moves the entry from executing to finished for logging; a command whose
                    // handle fires before it was sent stays in the send queue.
                    lock (lo)
                    {
                        _waitHandles.Remove((int)e.Value.Magic);
                        if (_commandExec.ContainsKey((int)e.Value.Magic))
                        {
                            _commandFinished.Add((int)e.Value.Magic, _commandExec[(int)e.Value.Magic]);
                            _commandExec.Remove((int)e.Value.Magic);
                        }
                    }
                }
            }
        }

        private void _command_ValueChanged(object sender, PlcObjectChangedEventArgs<ST_Command> e)
        {
            // The idle state written by CommandFinished has Execute false, so it is ignored here
            // instead of being handled as a new request.
            if (e.Value.Execute && e.Value.ID != CommandID.hmi_idle)
            {
                logger.Information("HMI command: {0}", e.Value);
                switch (e.Value.ID)
                {
                    case CommandID.hmi_table:
                        OnUserAction(new CommandEventArgs(e.Value));
                        break;
                    case CommandID.hmi_user_action:
                        OnUserAction(new CommandEventArgs(e.Value));
                        break;
                }
            }
        }

        private void _commandData_ValueChanged(object sender, PlcObjectChangedEventArgs<CommandData> e)
        {
            // Second half of the send handshake: after the PLC sets bCommandAdded, both flags are
            // cleared and written back, and the worker loop is released.
            if (e.Value.bCommandAdded)
            {
                Debug.WriteLine("Command added {0} ({1})", e.Value.NewCommand.ID, e.Value.NewCommand.Magic);
                _commandData.Data.bCommandAdded = false;
                _commandData.Data.bAddCommand = false;
                _commandData.Write();
                _waitCommand.Set();
            }

            // Updated on every notification, acknowledged or not, so the send limit follows the
            // PLC's own queue length.
            _CommandsInQueue = e.Value.iCommandCount;
        }

        /// <summary>
        /// Registers a handle and queues the command without waiting; the result is always true,
        /// and a Magic that is already pending makes Dictionary.Add throw before anything is
        /// queued.
        /// </summary>
        public bool SendCommand(Command cmd)
        {
            lock (lo)
            {
                _waitHandles.Add((int)cmd.PlcCommand.Magic, new ManualResetEvent(false));
                _commandSendQueue.Enqueue(cmd);
            }
            return true;
        }

        /// <summary>
        /// Signals and forgets every pending handle, so all blocked ExecuteCommand calls return
        /// true; queued or executing commands are not removed.
        /// </summary>
        public void ReleaseAllCommands()
        {
            lock (lo)
            {
                foreach (ManualResetEvent wh in _waitHandles.Values)
                    wh.Set();
                _waitHandles.Clear();
            }
        }

        /// <summary>
        /// Packs enabled, non-comment commands into consecutive slots, cloning each one so later
        /// list edits do not change what was written. For example, [A, comment, B, disabled C, D]
        /// fills slots 0 to 2 with A, B and D and sets count to 3. Slots at count and above keep
        /// their earlier contents.
        /// </summary>
        public void DownloadProgram(List<Command> commands)
        {
            int index = 0;
            for (int i = 0; i < commands.Count; i++)
            {
                if (commands[i].PlcCommand.ID != CommandID.comment && commands[i].Enabled)
                {
                    _processProgram.Data.Commands[index] = new ST_CommandStruct((ST_Command)commands[i].PlcCommand.Clone());
                    index++;
                }
            }
            _processProgram.Data.count = (short)index;
            _processProgram.Write();
        }

        /// <summary>
        /// Uses the same filter as DownloadProgram, so it returns the count that method would
        /// write.
        /// </summary>
        public int GetProgramSteps(List<Command> commands)
        {
            int index = 0;
            for (int i = 0; i < commands.Count; i++)
            {
                if (commands[i].PlcCommand.ID != CommandID.comment && commands[i].Enabled)
                {
                    index++;
                }
            }
            return index;
        }

        /// <summary>
        /// Blocks until completion, an Error report or ReleaseAllCommands, or until the timeout in
        /// milliseconds expires; a timeout of zero or less waits without limit.
        /// </summary>
        public bool ExecuteCommand(Command cmd, int timeout = 0)
        {
            ManualResetEvent wh;
            lock (lo)
            {
                // Registering and fetching under one lock stops ReleaseAllCommands from clearing
                // the entry in between; SendCommand re-enters the same lock.
                SendCommand(cmd);
                wh = _waitHandles[(int)cmd.PlcCommand.Magic];
            }
            if (timeout > 0)
            {
                bool finished = wh.WaitOne(timeout);
                // On timeout only the handle is dropped, so a late report is ignored while the
                // command stays queued or executing.
                if (!finished)
                {
                    lock (lo)
                    {
                        _waitHandles.Remove((int)cmd.PlcCommand.Magic);
                    }
                }
                return finished;
            }
            else
                return wh.WaitOne();
        }

        /// <summary>
        /// Drops only unsent commands; their handles stay registered, so an ExecuteCommand waiting
        /// on one returns only on timeout or ReleaseAllCommands.
        /// </summary>
        public void ClearCommandList()
        {
            lock (lo)
            {
                _commandSendQueue.Clear();
            }
        }

        /// <summary>
        /// First half of the handshake. _waitCommand is reset before the write so the worker does
        /// not return early on an acknowledgement left over from the previous command.
        /// </summary>
        private void SendCommandCommandPLC(Command cmd)
        {
            Debug.WriteLine("Send command {0} ({1})", cmd.ID, cmd.PlcCommand.Magic);
            _commandData.Data.NewCommand = cmd.PlcCommand;
            _commandData.Data.bAddCommand = true;
            _commandData.Data.bCommandAdded = false;
            _waitCommand.Reset();
            _commandData.Write();
        }

        protected override void ThreadLoop(object param)
        {
            logger.Information("Command controller started");

            while (_keepAlive)
            {
                // Sends at most one command per pass, and only while the PLC reports fewer than 10
                // commands queued on its side.
                if (_commandSendQueue.Count > 0 && _CommandsInQueue < 10)
                {
                    Command cmd;
                    lock (lo)
                    {
                        cmd = _commandSendQueue.Dequeue();
                        // The command is registered as executing before the write, so a fast
                        // completion report can already find it.
                        _commandExec.Add((int)cmd.PlcCommand.Magic, cmd);
                    }
                    SendCommandCommandPLC(cmd);
                    // After a 100 ms pause the loop waits up to 2 s for bCommandAdded and moves on
                    // even if none arrives.
                    Thread.Sleep(100);
                    _waitCommand.WaitOne(2000);
                }

                // Removes one finished command per pass and only logs it.
                if (_commandFinished.Count > 0)
                {
                    Command cmdFinished;
                    lock (lo)
                    {
                        cmdFinished = _commandFinished[_commandFinished.First().Key];
                        _commandFinished.Remove((int)cmdFinished.PlcCommand.Magic);
                    }
                    Debug.WriteLine("Command executed: {0} ({1})", cmdFinished.ID, cmdFinished.PlcCommand.Magic);
                }

                // Idles only when nothing is waiting to be sent or logged.
                if (_commandSendQueue.Count == 0 && _commandFinished.Count == 0)
                {
                    _wakeUpThread.WaitOne(200);
                }
            }
            logger.Information("Command controller stopped");
        }

        /// <summary>
        /// Clears _keepAlive and wakes the idle wait so ThreadLoop exits on its next check.
        /// </summary>
        protected override void ThreadStopping()
        {
            logger.Information("Command controller ThreadStopping.");
            _keepAlive = false;
            _wakeUpThread.Set();
        }
    }
}
