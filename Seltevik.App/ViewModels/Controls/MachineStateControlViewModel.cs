/*
 * Mirrors the PLC diagnostic service's machine status summary into bindable properties for a view.
 * The constructor subscribes to the service's summary-changed event, takes the current summary and
 * copies it out. Each later event re-reads the summary from the same singleton and copies it again
 * through UpdateData. Every property setter compares the new value with the stored one and raises
 * PropertyChanged only when they differ, so a refresh notifies the view just for fields that
 * changed. Axis positions become fixed three-decimal text, and per-gripper arrays become compact
 * strings sized by the configured gripper count.
 */
using Seltevik.Config;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight;

#nullable enable

namespace Seltevik.App.ViewModels.Controls;

/// <summary>
/// Provides a ViewModel to allow viewing and interacting with the state of a machine.
/// </summary>
public class MachineStateControlViewModel : ViewModelBase
{

	/// <summary>
	/// Initializes a new instance of the MachineStateControlViewModel class.
	/// </summary>
	public MachineStateControlViewModel()
	{
		// Subscribing before reading the summary means a change raised after the read below still
		// triggers a refresh. The handler is an instance method, so the service's event keeps this
		// view model reachable while the subscription lasts.
		PLC.PLC.Instance.Service.Diagnostic.MachineStatusSummaryChanged += Diagnostic_MachineStatusSummaryChanged;
		Summary = PLC.PLC.Instance.Service.Diagnostic.MachineStatusSummary;
		// Fills every bound property at construction, so the view shows the current state without
		// waiting for the first change event.
		UpdateData();
	}
	private void Diagnostic_MachineStatusSummaryChanged(
		object?                sender,
		System.EventArgs e
	)
	{
		// The event arguments are ignored and the new state is fetched from the singleton. The
		// handler therefore shows whatever summary is held there when it runs.
		Summary = PLC.PLC.Instance.Service.Diagnostic.MachineStatusSummary;
		UpdateData();
	}
	/// <summary>
	/// Copies each field of Summary into its matching property, so Summary must already be set
	/// because it is read without a check. Flags, machine state and command ids pass through
	/// unchanged, while positions and gripper arrays are converted to text.
	/// </summary>
	private void UpdateData()
	{
		MachineState              = Summary.MachineState;
		MachineReady              = Summary.MachineReady;
		PendingCommandId          = Summary.PendingCommandId;
		ErrorMain                 = Summary.ErrorMain;
		StartAutomatic            = Summary.StartAutomatic;
		AutomaticRunning          = Summary.AutomaticRunning;
		CommandIdClamping         = Summary.CommandIdClamping;
		ErrorClamping             = Summary.ErrorClamping;
		ClampingReadyForCommand   = Summary.ClampingReadyForCommand;
		// The custom format "0.000" always gives three decimals and rounds the rest, for example
		// 12.3456 becomes 12.346 and 5 becomes 5.000. The decimal separator follows the current
		// culture.
		PosClamping1              = Summary.PosClamping1.ToString(format: "0.000");
		PosClamping2              = Summary.PosClamping2.ToString(format: "0.000");
		CommandIdGripper          = Summary.CommandIdGripper;
		ErrorGripper              = Summary.ErrorGripper;
		GripperReadyForCommand    = Summary.GripperReadyForCommand;
		FingerClosed              = Summary.FingerClosed;
		// The three strings are cleared before the loop because the loop appends to them; without
		// the reset, text from the previous refresh would stay in front. Each append goes through
		// the setter, so a refresh raises PropertyChanged for the empty string and again for every
		// intermediate value that differs.
		OpenState                 = "";
		ClosedState               = "";
		PosGripper                = "";
		// The configured gripper count bounds the loop, not the array lengths, so OpenState,
		// CloseState and PosGripper must each hold at least that many entries or indexing throws.
		// With a count of zero the three strings stay empty.
		for (int i = 0; i < MachineConfigService.Instance.ConfigData.Gripper.NumberOfGrippers; i++)
		{
			// Adds one character per gripper in index order, for example open states true, false,
			// true give 101.
			OpenState  += Summary.OpenState[i] ? "1" : "0";
			ClosedState += Summary.CloseState[i] ? "1" : "0";
			// The cast to int drops any fractional part, and each value is followed by a space.
			// Positions 10.2 and 20.7 therefore give "10 20 " with a trailing space.
			PosGripper += ((int)Summary.PosGripper[i]).ToString() + " ";
		}
		// The bending, cutter and table sections follow the clamping pattern: command ids and
		// flags pass through, and positions get the same three-decimal format.
		CommandIdUpperBend      = Summary.CommandIdUpperBend;
		ErrorUpperBend          = Summary.ErrorUpperBend;
		PosUpperBend            = Summary.PosUpperBend.ToString(format: "0.000");
		UpperBendingReadyForCommand = Summary.UpperBendingReadyForCommand;
		CommandIdLowerBend          = Summary.CommandIdLowerBend;
		ErrorLowerBend          = Summary.ErrorLowerBend;
		PosLowerBend            = Summary.PosLowerBend.ToString(format: "0.000");
		LowerBendingReadyForCommand = Summary.LowerBendingReadyForCommand;
		CommandIdCutter         = Summary.CommandIdCutter;
		ErrorCutter             = Summary.ErrorCutter;
		CutterReadyForCommand   = Summary.CutterReadyForCommand;
		PosCutter               = Summary.PosCutter.ToString(format: "0.000");
		PosCutterGap            = Summary.PosCutterGap.ToString(format: "0.000");
		CommandIdTable          = Summary.CommandIdTable;
		ErrorTable              = Summary.ErrorTable;
		PosTable1               = Summary.PosTable1.ToString(format: "0.000");
		PosTable2               = Summary.PosTable2.ToString(format: "0.000");
	}

	/// <summary>
	/// Test starts with a fixed default and UpdateData never sets it, so it changes only when a
	/// binding or caller writes it.
	/// </summary>
	private string _testString = "Test";
	public string Test
	{
		get => _testString;

		set
		{
			if (string.Equals(_testString, value, System.StringComparison.Ordinal)) return;
			_testString = value;
			RaisePropertyChanged(propertyName: nameof(Test));
		}
	}

	private MainMachineState _machineState;

	public MainMachineState MachineState
	{
		get => _machineState;

		set
		{
			// An equal value returns early, so assigning the same state on every refresh raises no
			// notification.
			if (_machineState == value) return;
			_machineState = value;
			RaisePropertyChanged(propertyName: nameof(MachineState));
		}
	}

	private bool _machineReady;

	public bool MachineReady
	{
		get => _machineReady;

		set
		{
			if (_machineReady == value) return;
			_machineReady = value;
			RaisePropertyChanged(propertyName: nameof(MachineReady));
		}
	}

	private CommandID _pendingCommandId;

	public CommandID PendingCommandId
	{
		get => _pendingCommandId;

		set
		{
			if (_pendingCommandId == value) return;
			_pendingCommandId = value;
			RaisePropertyChanged(propertyName: nameof(PendingCommandId));
		}
	}

	private bool _errorMain;

	public bool ErrorMain
	{
		get => _errorMain;

		set
		{
			if (_errorMain == value) return;
			_errorMain = value;
			RaisePropertyChanged(propertyName: nameof(ErrorMain));
		}
	}

	private bool _startAutomatic;

	public bool StartAutomatic
	{
		get => _startAutomatic;

		set
		{
			if (_startAutomatic == value) return;
			_startAutomatic = value;
			RaisePropertyChanged(propertyName: nameof(StartAutomatic));
		}
	}

	private bool _automaticRunning;

	public bool AutomaticRunning
	{
		get => _automaticRunning;

		set
		{
			if (_automaticRunning == value) return;
			_automaticRunning = value;
			RaisePropertyChanged(propertyName: nameof(AutomaticRunning));
		}
	}

	private CommandID _commandIdClamping;

	public CommandID CommandIdClamping
	{
		get => _commandIdClamping;

		set
		{
			if (_commandIdClamping == value) return;
			_commandIdClamping = value;
			RaisePropertyChanged(propertyName: nameof(CommandIdClamping));
		}
	}

	private bool _errorClamping;

	public bool ErrorClamping
	{
		get => _errorClamping;

		set
		{
			if (_errorClamping == value) return;
			_errorClamping = value;
			RaisePropertyChanged(propertyName: nameof(ErrorClamping));
		}
	}

	private bool _clampingReadyForCommand;

	public bool ClampingReadyForCommand
	{
		get => _clampingReadyForCommand;

		set
		{
			if (_clampingReadyForCommand == value) return;
			_clampingReadyForCommand = value;
			RaisePropertyChanged(propertyName: nameof(ClampingReadyForCommand));
		}
	}

	private string _posClamping1;

	public string PosClamping1
	{
		get => _posClamping1;

		set
		{
			// Strings compare ordinally, so a refresh that formats the same number to identical
			// text raises nothing, while any change visible at three decimals is notified.
			if (string.Equals(_posClamping1, value, System.StringComparison.Ordinal)) return;
			_posClamping1 = value;
			RaisePropertyChanged(propertyName: nameof(PosClamping1));
		}
	}

	private string _posClamping2;

	public string PosClamping2
	{
		get => _posClamping2;

		set
		{
			if (string.Equals(_posClamping2, value, System.StringComparison.Ordinal)) return;
			_posClamping2 = value;
			RaisePropertyChanged(propertyName: nameof(PosClamping2));
		}
	}

	private CommandID _commandIdGripper;

	public CommandID CommandIdGripper
	{
		get => _commandIdGripper;

		set
		{
			if (_commandIdGripper == value) return;
			_commandIdGripper = value;
			RaisePropertyChanged(propertyName: nameof(CommandIdGripper));
		}
	}

	private bool _errorGripper;

	public bool ErrorGripper
	{
		get => _errorGripper;

		set
		{
			if (_errorGripper == value) return;
			_errorGripper = value;
			RaisePropertyChanged(propertyName: nameof(ErrorGripper));
		}
	}

	private bool _gripperReadyForCommand;

	public bool GripperReadyForCommand
	{
		get => _gripperReadyForCommand;

		set
		{
			if (_gripperReadyForCommand == value) return;
			_gripperReadyForCommand = value;
			RaisePropertyChanged(propertyName: nameof(GripperReadyForCommand));
		}
	}

	private bool _fingerClosed;

	public bool FingerClosed
	{
		get => _fingerClosed;

		set
		{
			if (_fingerClosed == value) return;
			_fingerClosed = value;
			RaisePropertyChanged(propertyName: nameof(FingerClosed));
		}
	}

	private string _openState;

	public string OpenState
	{
		get => _openState;

		set
		{
			if (string.Equals(_openState, value, System.StringComparison.Ordinal)) return;
			_openState = value;
			RaisePropertyChanged(propertyName: nameof(OpenState));
		}
	}

	private string _closedState;

	public string ClosedState
	{
		get => _closedState;

		set
		{
			if (string.Equals(_closedState, value, System.StringComparison.Ordinal)) return;
			_closedState = value;
			RaisePropertyChanged(propertyName: nameof(ClosedState));
		}
	}

	private string _posGripper;

	public string PosGripper
	{
		get => _posGripper;

		set
		{
			if (string.Equals(_posGripper, value, System.StringComparison.Ordinal)) return;
			_posGripper = value;
			RaisePropertyChanged(propertyName: nameof(PosGripper));
		}
	}

	private CommandID _commandIdUpperBend;

	public CommandID CommandIdUpperBend
	{
		get => _commandIdUpperBend;

		set
		{
			if (_commandIdUpperBend == value) return;
			_commandIdUpperBend = value;
			RaisePropertyChanged(propertyName: nameof(CommandIdUpperBend));
		}
	}

	private bool _errorUpperBend;

	public bool ErrorUpperBend
	{
		get => _errorUpperBend;

		set
		{
			if (_errorUpperBend == value) return;
			_errorUpperBend = value;
			RaisePropertyChanged(propertyName: nameof(ErrorUpperBend));
		}
	}

	private string _posUpperBend;

	public string PosUpperBend
	{
		get => _posUpperBend;

		set
		{
			// Only a change that survives rounding to three decimals reaches the view. A move from
			// 1.0001 to 1.0004 formats to 1.000 both times and is not notified.
			if (string.Equals(_posUpperBend, value, System.StringComparison.Ordinal)) return;
			_posUpperBend = value;
			RaisePropertyChanged(propertyName: nameof(PosUpperBend));
		}
	}

	private bool _upperBendingReadyForCommand;

	public bool UpperBendingReadyForCommand
	{
		get => _upperBendingReadyForCommand;

		set
		{
			if (_upperBendingReadyForCommand == value) return;
			_upperBendingReadyForCommand = value;
			RaisePropertyChanged(propertyName: nameof(UpperBendingReadyForCommand));
		}
	}

	private CommandID _commandIdLowerBend;

	public CommandID CommandIdLowerBend
	{
		get => _commandIdLowerBend;

		set
		{
			if (_commandIdLowerBend == value) return;
			_commandIdLowerBend = value;
			RaisePropertyChanged(propertyName: nameof(CommandIdLowerBend));
		}
	}

	private bool _errorLowerBend;

	public bool ErrorLowerBend
	{
		get => _errorLowerBend;

		set
		{
			if (_errorLowerBend == value) return;
			_errorLowerBend = value;
			RaisePropertyChanged(propertyName: nameof(ErrorLowerBend));
		}
	}

	private string _posLowerBend;

	public string PosLowerBend
	{
		get => _posLowerBend;

		set
		{
			if (string.Equals(_posLowerBend, value, System.StringComparison.Ordinal)) return;
			_posLowerBend = value;
			RaisePropertyChanged(propertyName: nameof(PosLowerBend));
		}
	}

	private bool _lowerBendingReadyForCommand;

	public bool LowerBendingReadyForCommand
	{
		get => _lowerBendingReadyForCommand;

		set
		{
			if (_lowerBendingReadyForCommand == value) return;
			_lowerBendingReadyForCommand = value;
			RaisePropertyChanged(propertyName: nameof(LowerBendingReadyForCommand));
		}
	}

	private CommandID _commandIdCutter;

	public CommandID CommandIdCutter
	{
		get => _commandIdCutter;

		set
		{
			if (_commandIdCutter == value) return;
			_commandIdCutter = value;
			RaisePropertyChanged(propertyName: nameof(CommandIdCutter));
		}
	}

	private bool _cutterReadyForCommand;

	public bool CutterReadyForCommand
	{
		get => _cutterReadyForCommand;

		set
		{
			if (_cutterReadyForCommand == value) return;
			_cutterReadyForCommand = value;
			RaisePropertyChanged(propertyName: nameof(CutterReadyForCommand));
		}
	}

	private bool _errorCutter;

	public bool ErrorCutter
	{
		get => _errorCutter;

		set
		{
			if (_errorCutter == value) return;
			_errorCutter = value;
			RaisePropertyChanged(propertyName: nameof(ErrorCutter));
		}
	}

	private string _posCutter;

	public string PosCutter
	{
		get => _posCutter;

		set
		{
			if (string.Equals(_posCutter, value, System.StringComparison.Ordinal)) return;
			_posCutter = value;
			RaisePropertyChanged(propertyName: nameof(PosCutter));
		}
	}

	private string _posCutterGap;

	public string PosCutterGap
	{
		get => _posCutterGap;

		set
		{
			if (string.Equals(_posCutterGap, value, System.StringComparison.Ordinal)) return;
			_posCutterGap = value;
			RaisePropertyChanged(propertyName: nameof(PosCutterGap));
		}
	}

	private CommandID _commandIdTable;

	public CommandID CommandIdTable
	{
		get => _commandIdTable;

		set
		{
			if (_commandIdTable == value) return;
			_commandIdTable = value;
			RaisePropertyChanged(propertyName: nameof(CommandIdTable));
		}
	}

	private bool _errorTable;

	public bool ErrorTable
	{
		get => _errorTable;

		set
		{
			if (_errorTable == value) return;
			_errorTable = value;
			RaisePropertyChanged(propertyName: nameof(ErrorTable));
		}
	}

	private string _posTable1;

	public string PosTable1
	{
		get => _posTable1;

		set
		{
			if (string.Equals(_posTable1, value, System.StringComparison.Ordinal)) return;
			_posTable1 = value;
			RaisePropertyChanged(propertyName: nameof(PosTable1));
		}
	}

	private string _posTable2;

	public string PosTable2
	{
		get => _posTable2;

		set
		{
			if (string.Equals(_posTable2, value, System.StringComparison.Ordinal)) return;
			_posTable2 = value;
			RaisePropertyChanged(propertyName: nameof(PosTable2));
		}
	}

	/// <summary>
	/// Holds the latest summary read from the diagnostic service, and UpdateData reads its fields
	/// after each assignment.
	/// </summary>
	private MachineStatusSummary _summary;

	public MachineStatusSummary Summary
	{
		get => _summary;

		set
		{
			// The static object.Equals returns true when both are null or when the current
			// summary's Equals accepts the new one. In that case nothing is stored or raised, and
			// the following UpdateData re-copies from the summary already held.
			if (Equals(_summary, value)) return;
			_summary = value;
			RaisePropertyChanged(propertyName: nameof(Summary));
		}
	}

}
