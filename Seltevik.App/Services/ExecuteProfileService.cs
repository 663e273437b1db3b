/*
 * A single service that turns the current profile's command steps into a PLC program. It writes
 * the sheet thickness, material and length, downloads the program, and then follows the run
 * through events of the PLC service. Run refuses to start while a run is starting or running. It
 * subscribes to the current service, sets IsStartup and shows the start dialog unless the pedal or
 * the panel triggered it. The processing-state handler moves IsStartup to IsRunning when the PLC
 * reports running, and clears both on finish or stop. The user-action, safety and alarm handlers
 * act only while IsRunning and open the dialogs of the other partial part.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.Core.Material;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight.Messaging;
using Serilog;

namespace Seltevik.App.Services;

/// <summary>
/// Runs the current profile on the machine: builds its program with the CommandFactory, downloads it to the PLC
/// and follows the process until it ends
/// </summary>
public partial class ExecuteProfileService
{
    private readonly ILogger logger = Log.ForContext<ExecuteProfileService>();

    /// <summary>
    /// The constructor is private, so Default is the only instance and holds all the state below.
    /// </summary>
    public static ExecuteProfileService Default { get; } = new ExecuteProfileService();

    /// <summary>
    /// These cached instances let Subscribe attach handlers once per service or controller
    /// instance.
    /// </summary>
    private CommandController _commandController;
    private PlcService _service;
    /// <summary>
    /// Counts ended pieces (user-action code 3) across runs until ClearProductionCounter. The
    /// dialogs show it.
    /// </summary>
    private int _productionCounter;
    private bool _startDialogOpen;
    private bool _alarmDialogOpen;

    private ExecuteProfileService()
    {
    }

    /// <summary>
    /// The program is downloaded, the process has not started yet
    /// </summary>
    public bool IsStartup { get; private set; }

    /// <summary>
    /// Set when the PLC first reports running; cleared on finish or stop.
    /// </summary>
    public bool IsRunning { get; private set; }

    /// <summary>
    /// The profile run last
    /// </summary>
    public Profile Profile { get; private set; }

    /// <summary>
    /// The commands of the program, with a comment at the start of each step
    /// </summary>
    public List<Command> CommandList { get; private set; } = new List<Command>();

    /// <summary>
    /// Runs the current profile from the given step; from the pedal or the panel the sheet is in the machine already
    /// </summary>
    public void Run(bool fromPedal, bool fromPanel, int startStep)
    {
        // A second Run during startup or a run is ignored with a warning.
        if (IsRunning || IsStartup)
        {
            logger.Warning("Profile is running already");
            return;
        }

        var profile = ProfileService.Default.CurrentProfile;
        if (profile == null || profile.BendSetup.CommandSteps.Count == 0)
        {
            logger.Error("No profile to run");
            return;
        }
        // A start step out of range falls back to the first step. The log shows the step 1-based.
        if (startStep < 0 || startStep >= profile.BendSetup.CommandSteps.Count)
            startStep = 0;

        logger.Information("Run profile {0} from step {1}", profile.ProfileName, startStep + 1);
        // Subscribing comes first, so _service is set before the download and the state events of
        // this run are handled.
        Subscribe();
        CommandList = CreateCommands(profile, startStep);
        // IsStartup and Profile are set before the download, because the state handler ignores
        // events while Profile is null and only ends a run that is starting or running.
        IsStartup = true;
        Profile = profile;
        Profile.LastRun = DateTime.Now;

        // Thickness, material and length reach the PLC before the program that uses them.
        WriteSheetThickness(profile.MaterialData.Thickness);
        UpdateMaterialData(profile.MaterialData, profile.ProfileLength);
        _service.CommandController.DownloadProgram(CommandList);
        Messenger.Default.Send(new ProcessExecuteMessage(MainMachineState.STARTING_PROCESSING, profile));

        if (!fromPedal && !fromPanel)
            ShowStartDialog();
    }

    public void WriteSheetThickness(double thickness)
    {
        WriteValue("global.Process.SheetThickness", thickness);
    }

    public void WriteSheetLength(double length)
    {
        WriteValue("global.Process.SheetLength", length);
    }

    /// <summary>
    /// Passes the material and the length of the sheet to bend to the PLC
    /// </summary>
    public void UpdateMaterialData(Material material, double length)
    {
        PLC.PLC.Instance.Service.Bending.SetMaterial(material);
        WriteSheetLength(length);
    }

    public void UpdateClampForce(int force)
    {
        WriteValue("global.Clamping.ClampForce", force);
    }

    public void ClearProductionCounter()
    {
        _productionCounter = 0;
    }

    /// <summary>
    /// Writes one value to the named PLC symbol through a new PlcObject.
    /// </summary>
    private static void WriteValue<T>(string symbol, T value) where T : new()
    {
        var plcObject = new PlcObject<T>(symbol);
        plcObject.Data = value;
        plcObject.Write();
    }

    private List<Command> CreateCommands(Profile profile, int startStep)
    {
        var setup = profile.BendSetup;
        var steps = setup.CommandSteps;
        var material = profile.MaterialData;
        var factory = new CommandFactory(material, profile.ProfileWidth, setup.IsUseTable, setup.IsUseGripper, setup.IsCutting);
        factory.SheetLength = profile.ProfileLength;
        factory.SetupType = setup.SetupType;
        factory.ReferencePoint = setup.ReferencePoint;
        factory.ReferencePoint2 = setup.ReferencePoint2;
        factory.ReferencePoint3 = setup.ReferencePoint3;
        factory.NumberOfPieces = profile.NumberOfPieces;

        // A positive radius in the setup replaces the material's tool radius, and each bend step
        // can replace it again with its own.
        double toolRadius = setup.UserDefinedToolRadius > 0 ? setup.UserDefinedToolRadius : material.MaterialBendInfo.ToolRadius;

        // bend steps with the beam they bend on and the bend after them
        var bends = new Dictionary<CommandStep, ProfileExecutingStep>();
        ProfileExecutingStep next = null;
        // Walks backwards from the last step down to startStep, so each bend can point to the bend
        // after it. For example, bends at steps 2, 5 and 7 give 7 with IsLast and no next, 5
        // pointing to 7, and 2 pointing to 5. Afterwards next holds the earliest bend.
        for (int i = steps.Count - 1; i >= startStep; --i)
        {
            if (!steps[i].IsBendStep)
                continue;
            var data = new ProfileExecutingStep
            {
                ToolRadius = steps[i].ToolRadius > 0 ? steps[i].ToolRadius : toolRadius,
                IsUp = steps[i].Value > 0,
                IsLast = next == null,
                NextStepDirection = next
            };
            bends[steps[i]] = data;
            next = data;
        }

        // Cam-in commands are added only for the directions that occur: up bends (positive values)
        // use the bottom, while down bends and zero values use the top. Mixed profiles get both.
        if (bends.Values.Any(b => b.IsUp))
            factory.CamInBottom(toolRadius);
        if (bends.Values.Any(b => !b.IsUp))
            factory.CamInTop(toolRadius);

        // The first Cut or Move takes the sheet. Later moves only reposition it.
        bool isTaken = false;
        // The last bend seen; Press and Pinch read its direction and angle.
        CommandStep lastBend = null;
        for (int i = startStep; i < steps.Count; ++i)
        {
            var step = steps[i];
            // Each step starts with a comment command naming it, so steps without a case below add
            // only that comment.
            factory.Commands.Add(new CommandComment(step.ToString()));
            ProfileExecutingStep data;
            // Non-bend steps get default data whose next bend is the one still ahead. Before the
            // first bend that is the earliest bend from the backward pass, and after each bend it
            // becomes that bend's successor. After the last bend it is null, so IsLast is true.
            if (bends.TryGetValue(step, out var bendData))
            {
                data = bendData;
                next = bendData.NextStepDirection;
            }
            else
                data = new ProfileExecutingStep { ToolRadius = toolRadius, IsUp = true, IsLast = next == null, NextStepDirection = next };

            switch (step.StepType)
            {
                case CommandStepType.Cut:
                    // Cut and Move take conicity from H1; Flip and Rotate take it from H2.
                    factory.Conicity = step.H1;
                    if (!isTaken)
                        factory.TakeSheet2(step.Value, true, step.Value);
                    isTaken = true;
                    factory.MoveGripperToCut(step.Value);
                    factory.Cut();
                    break;

                case CommandStepType.Move:
                case CommandStepType.RadiusBend:
                    factory.Conicity = step.H1;
                    if (!isTaken)
                        factory.TakeSheet2(step.Value, true, step.Value);
                    else
                    {
                        // The beams are parked before a sheet that is already held is moved.
                        factory.ParkBendingBeams(false);
                        if (setup.IsUseGripper)
                            factory.MoveGripper(step.Value, BendDirection.Unknown, step.H2);
                        else
                            factory.MoveGripperBackgauge(step.Value, step.H2);
                    }
                    isTaken = true;
                    // A radius bend adds the emboss command after the positioning.
                    if (step.StepType == CommandStepType.RadiusBend)
                        factory.Commands.Add(new CommandGripperEmboss(step.I1, step.Length, step.H3, step.Correction, 0, step.I2, factory.GripperSpeedForward, step.H4));
                    break;

                case CommandStepType.Flip:
                case CommandStepType.Rotate:
                case CommandStepType.FlipRotate:
                    factory.Conicity = step.H2;
                    factory.ParkBendingBeams(false);
                    // Flip gives flip only, Rotate gives rotate only, and FlipRotate gives both.
                    // The sheet is then taken again at the step's value.
                    factory.UserAction(step.StepType != CommandStepType.Rotate, step.StepType != CommandStepType.Flip);
                    factory.TakeSheet2(step.Value, true, step.Value);
                    isTaken = true;
                    break;

                case CommandStepType.Bend:
                case CommandStepType.SR_Bend:
                    factory.Bend(step.Value, step.Correction, data);
                    lastBend = step;
                    break;

                case CommandStepType.Press:
                    // The press direction is taken from whether the last bend was negative, and is
                    // false when no bend came before.
                    factory.Press(lastBend != null && lastBend.Value < 0, step.Length, step.Value, step.I1, step.GripperOffset, step.SpeedFactor);
                    break;

                case CommandStepType.PressReLoad:
                    factory.PressReLoad(step.Length, step.Value, step.I1, step.GripperOffset);
                    break;

                case CommandStepType.SmartHem:
                    factory.SmartHem(step.Length, step.Value, step.I1, step.GripperOffset, step.I2 == 1, data);
                    break;

                case CommandStepType.Pinch:
                    // The pinch uses the absolute angle of the last bend, or 90 when there was
                    // none.
                    factory.InsidePinch(step.Length, lastBend != null ? Math.Abs(lastBend.Value) : 90, step.H2, step.H1, step.H3, step.GripperOffset, step.H5, data);
                    break;

                case CommandStepType.ManualPress:
                    factory.ManualPress(step.Value);
                    break;
            }
        }

        factory.FinalizeCommands(setup.IsCutting, false);
        return factory.Commands;
    }

    // events of the PLC service the run follows; the service is created anew when the PLC reconnects
    private void Subscribe()
    {
        var service = PLC.PLC.Instance.Service;
        // The service is checked on its own, so handlers are added once per new service instance.
        if (_service != service)
        {
            _service = service;
            service.Safety.SafetyStateChanged += Safety_SafetyStateChanged;
            service.AlarmController.AlarmStateChanged += AlarmController_AlarmStateChanged;
        }
        // The controller is checked separately, so a new controller on the same service is picked
        // up too.
        if (_commandController != service.CommandController)
        {
            _commandController = service.CommandController;
            _commandController.ProcessingStateChanged += CommandController_ProcessingStateChanged;
            _commandController.UserAction += CommandController_UserAction;
        }
    }

    private void CommandController_ProcessingStateChanged(object sender, ProcessingStateChangedEventArgs e)
    {
        // Events that come before any profile has run are ignored.
        if (Profile == null)
            return;

        var data = e.StateData;
        // Every state is forwarded, including repeats.
        Messenger.Default.Send(new ProcessingStateChangedMessage(data));

        if (data.IsRunning && !data.IsFinished && !data.IsStopped)
        {
            // Repeated running states after the first change nothing.
            if (IsRunning)
                return;
            IsRunning = true;
            IsStartup = false;
            Profile.IsRunning = true;
            logger.Information("Profile {0} started", Profile.ProfileName);
            // the screens move the machine view on it: on the UI thread, not the PLC's
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() => Messenger.Default.Send(new ProcessExecuteMessage(MainMachineState.IDLE_PROCESSING, Profile)));
            // The start dialog is closed once the machine runs. Its closing then skips the stop,
            // because IsRunning is already true.
            if (_startDialogOpen)
                CloseDialogs();
        }
        else if ((IsRunning || IsStartup) && (data.IsFinished || data.IsStopped))
        {
            // Success needs finished without stopped.
            bool success = data.IsFinished && !data.IsStopped;
            IsRunning = false;
            IsStartup = false;
            Profile.IsRunning = false;
            logger.Information("Profile {0} {1}", Profile.ProfileName, success ? "finished" : "stopped");
            Messenger.Default.Send(new ProcessFinishedMessage(success));
            if (success)
                ShowFinishedDialog();
        }
    }

    private void CommandController_UserAction(object sender, CommandEventArgs e)
    {
        if (!IsRunning)
            return;

        // Only hmi_user_action opens a dialog. Any other command is answered at once with false.
        if (e.PlcCommand.ID == CommandID.hmi_user_action)
        {
            // Code 3 marks the end of a piece. The counter rises before the dialog so that the
            // dialog shows it. Other codes choose the text through DisplayStep.
            bool isEnd = e.PlcCommand.iParam[0] == 3;
            if (isEnd)
                _productionCounter++;
            ShowUserActionDialog(e.PlcCommand.iParam[0], isEnd);
        }
        else
        {
            _commandController.CommandFinished(false);
        }
    }

    private void Safety_SafetyStateChanged(object sender, EventArgs e)
    {
        // Safety faults open a dialog only during a run.
        if (IsRunning && _service.Safety.SafetyFailure)
            ShowSafetyFaultDialog();
    }

    private void AlarmController_AlarmStateChanged(object sender, EventArgs e)
    {
        // Alarms open at most one dialog at a time, and only during a run.
        if (IsRunning && _service.AlarmController.AlarmCount > 0 && !_alarmDialogOpen)
            ShowAlarmDialog();
    }
}
