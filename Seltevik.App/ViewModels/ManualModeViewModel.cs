/*
 * Runs the manual-mode screen: it builds the list of selectable manual functions and pushes the
 * selected one to the PLC machine service, both as a ManualFunction value and as upper and lower
 * bend-cheek modes. The bend entry is always added first, followed by cut when the cutter is
 * enabled in config and emboss from software level 2 upward. The child view models for gripper,
 * material, clamping, bend, cut and emboss live here, and the clamping and cut ones receive this
 * instance. Machine-state events and material-change messages refresh the enabled flag and the
 * child views. Entering the view syncs material data, the override and the labels; leaving it
 * turns manual mode and both cheeks off.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Properties;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Functions;
using Seltevik.Config;
using Seltevik.Localization.Properties;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Media;

namespace Seltevik.App.ViewModels
{
	public partial class ManualModeViewModel : BaseViewModel
	{
		/// <summary>
		/// Backing field that WriteFunctionToPLC reads directly once a selection is guaranteed.
		/// </summary>
		private ManualModeFunction _selectedFunction;
		/// <summary>
		/// WriteFunctionToPLC sets its IsCutting flag to true only while the cut function is
		/// selected.
		/// </summary>
		private ManualGripperViewModel _manualGripperViewModel = new ManualGripperViewModel();
		private ManualMaterialViewModel _manualMaterialViewModel = new ManualMaterialViewModel();
		private ManualClampingViewModel _manualClampingViewModel;
		private ManualBendViewModel _manualBendViewModel = new ManualBendViewModel();
		/// <summary>
		/// Created in the constructor because it needs this instance; its CutterPos also gates
		/// IsFunctionEnabled.
		/// </summary>
		private ManualCutViewModel _manualCutViewMode;
		private ManualEmbossViewModel _manualEmbossViewModel = new ManualEmbossViewModel();


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<ManualModeFunction> _manualModeFunctions;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isFunctionEnabled;

		private double _globalOverride;

		/// <summary>
		/// Read-only alias for the same field as ManualMaterialViewModel, so replacing that
		/// property changes what this returns too.
		/// </summary>
		public ManualMaterialViewModel MaterialViewModel => _manualMaterialViewModel;

		public ObservableCollection<ManualModeFunction> ManualModeFunctions
		{
			get => _manualModeFunctions;
			set
			{
				// Equal or identical values raise nothing; otherwise old and new values are passed
				// with the change notification, the same pattern the other setters below follow.
				if (!object.Equals(_manualModeFunctions, value))
				{
					object oldValue = ManualModeFunctions;
					_manualModeFunctions = value;
					object newValue = ManualModeFunctions;
					RaisePropertyChanged("ManualModeFunctions", oldValue, newValue);
				}
			}
		}

		public ManualGripperViewModel ManualGripperViewModel
		{
			get => _manualGripperViewModel;
			set
			{
				if (!object.Equals(_manualGripperViewModel, value))
				{
					object oldValue = ManualGripperViewModel;
					_manualGripperViewModel = value;
					object newValue = ManualGripperViewModel;
					RaisePropertyChanged("ManualGripperViewModel", oldValue, newValue);
				}
			}
		}

		public ManualMaterialViewModel ManualMaterialViewModel
		{
			get => _manualMaterialViewModel;
			set
			{
				if (!object.Equals(_manualMaterialViewModel, value))
				{
					object oldValue = ManualMaterialViewModel;
					_manualMaterialViewModel = value;
					object newValue = ManualMaterialViewModel;
					RaisePropertyChanged("ManualMaterialViewModel", oldValue, newValue);
				}
			}
		}

		public ManualClampingViewModel ManualClampingViewModel
		{
			get => _manualClampingViewModel;
			set
			{
				if (!object.Equals(_manualClampingViewModel, value))
				{
					object oldValue = ManualClampingViewModel;
					_manualClampingViewModel = value;
					object newValue = ManualClampingViewModel;
					RaisePropertyChanged("ManualClampingViewModel", oldValue, newValue);
				}
			}
		}

		public ManualBendViewModel ManualBendViewModel
		{
			get => _manualBendViewModel;
			set
			{
				if (!object.Equals(_manualBendViewModel, value))
				{
					object oldValue = ManualBendViewModel;
					_manualBendViewModel = value;
					object newValue = ManualBendViewModel;
					RaisePropertyChanged("ManualBendViewModel", oldValue, newValue);
				}
			}
		}

		public ManualEmbossViewModel ManualEmbossViewModel
		{
			get => _manualEmbossViewModel;
			set
			{
				if (!object.Equals(_manualEmbossViewModel, value))
				{
					object oldValue = ManualEmbossViewModel;
					_manualEmbossViewModel = value;
					object newValue = ManualEmbossViewModel;
					RaisePropertyChanged("ManualEmbossViewModel", oldValue, newValue);
				}
			}
		}

		public ManualModeFunction SelectedFunction
		{
			get => _selectedFunction;
			set
			{
				// A null value falls back to the first entry, so the selection stays set while the
				// list has items. Each change is written to the PLC before notifications go out,
				// and HomingCommand is re-announced because its getter builds a new command each
				// time.
				if (!object.Equals(_selectedFunction, value))
				{
					object oldValue = SelectedFunction;
					object oldValue2 = HomingCommand;
					if (value == null)
					{
						Set(ref _selectedFunction, ManualModeFunctions.FirstOrDefault());
					}
					else
					{
						Set(ref _selectedFunction, value);
					}
					WriteFunctionToPLC();
					object newValue = HomingCommand;
					RaisePropertyChanged("HomingCommand", oldValue2, newValue);
					object newValue2 = SelectedFunction;
					RaisePropertyChanged("SelectedFunction", oldValue, newValue2);
				}
			}
		}

		public bool IsFunctionEnabled
		{
			get => _isFunctionEnabled;
			set
			{
				if (_isFunctionEnabled != value)
				{
					object oldValue = IsFunctionEnabled;
					_isFunctionEnabled = value;
					object newValue = IsFunctionEnabled;
					RaisePropertyChanged("IsFunctionEnabled", oldValue, newValue);
				}
			}
		}

		public double GlobalOverride
		{
			get => _globalOverride;
			set
			{
				if (_globalOverride != value)
				{
					object oldValue = GlobalOverride;
					_globalOverride = value;
					object newValue = GlobalOverride;
					RaisePropertyChanged("GlobalOverride", oldValue, newValue);
					// Setting the property forwards the new value to the PLC machine; code that
					// only needs to mirror the PLC value writes the backing field instead.
					PLC.PLC.Instance.Service.Machine.GlobalOverride = _globalOverride;
				}
			}
		}

		public void WriteFunctionToPLC()
		{
			// Reached only when nothing is selected yet. The entries are relabelled, and the first
			// entry is then selected through the setter, which re-enters this method and writes
			// the PLC once there before this call writes it again below. The first entry must
			// exist.
			if (SelectedFunction == null)
			{
				ManualModeFunctions[0].Name = App.GetLocString("label_Bend");

				if (ManualModeFunctions.Count > 1)
				{
					if (ManualModeFunctions[1].ViewModel is ManualCutViewModel)
					{
						ManualModeFunctions[1].Name = App.GetLocString("label_Cut");
					}
					else if (ManualModeFunctions[1].ViewModel is ManualEmbossViewModel)
					{
						ManualModeFunctions[1].Name = App.GetLocString("label_Emboss");
					}

				}

				SelectedFunction = ManualModeFunctions.FirstOrDefault();
			}

			if (_selectedFunction.ViewModel is ManualBendViewModel)
			{
				PLC.PLC.Instance.Service.Machine.ManualFunction = ManualFunction.Bend;

				// AngleDown takes precedence over AngleUp. For example, AngleDown 0 and AngleUp 90
				// enables the lower cheek at 90; with both at 0 no cheek mode is sent.
				if (_manualBendViewModel.AngleDown > 0)
					PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, true, _manualBendViewModel.AngleDown, _manualBendViewModel.EnableSemiAutomatic);
				else if (_manualBendViewModel.AngleUp > 0)
					PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Lower, true, _manualBendViewModel.AngleUp, _manualBendViewModel.EnableSemiAutomatic);

				ManualGripperViewModel.IsCutting = false;
				UpdateToolRadius();
			}
			else if (_selectedFunction.ViewModel is ManualCutViewModel)
			{
				// Cutting switches both cheeks off before the PLC is told the function is Cut.
				PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Lower, false, 0, false);
				PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, false, 0, false);
				PLC.PLC.Instance.Service.Machine.ManualFunction = ManualFunction.Cut;
				ManualGripperViewModel.IsCutting = true;
			}
			else if (_selectedFunction.ViewModel is ManualEmbossViewModel)
			{
				PLC.PLC.Instance.Service.Machine.ManualFunction = ManualFunction.Emboss;
				ManualGripperViewModel.IsCutting = false;
			}
			else
			{
				// Any other view model maps to Unknown.
				PLC.PLC.Instance.Service.Machine.ManualFunction = ManualFunction.Unknown;
				ManualGripperViewModel.IsCutting = false;
			}
		}

		public override void OnEnterView()
		{
			// Selecting here also writes the function to the PLC.
			// MaterialViewModel.SelectedMaterial must be non-null for the steps below.
			if (SelectedFunction == null)
			{
				SelectedFunction = ManualModeFunctions.FirstOrDefault();
			}

			ExecuteProfileService.Default.WriteSheetThickness(MaterialViewModel.SelectedMaterial.Thickness);
			// The length is converted to millimetres when the config uses inches, so this service
			// always receives millimetres.
			ExecuteProfileService.Default.UpdateMaterialData(MaterialViewModel.SelectedMaterial, MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToMM(MaterialViewModel.Length) : MaterialViewModel.Length);

			ManualBendViewModel.CurrentMaterial = MaterialViewModel.SelectedMaterial;
			ManualBendViewModel.UpdateView();

			ManualEmbossViewModel.CurrentMaterial = MaterialViewModel.SelectedMaterial;
			ManualEmbossViewModel.UpdateView();

			// Assigns the backing field so the value read from the PLC is not written straight
			// back by the property setter.
			_globalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
			RaisePropertyChanged("GlobalOverride");

			// Relabelling happens only when the first label no longer matches the current
			// localized text. Because ManualModeFunction raises no change events, both
			// notifications below are needed to refresh the bound names. Only index 1 is checked
			// for cut or emboss.
			if (ManualModeFunctions[0].Name != App.GetLocString("label_Bend"))
			{
				ManualModeFunctions[0].Name = App.GetLocString("label_Bend");
				if (ManualModeFunctions.Count > 1)
				{
					if (ManualModeFunctions[1].ViewModel is ManualCutViewModel)
					{
						ManualModeFunctions[1].Name = App.GetLocString("label_Cut");
					}
					else if (ManualModeFunctions[1].ViewModel is ManualEmbossViewModel)
					{
						ManualModeFunctions[1].Name = App.GetLocString("label_Emboss");
					}
				}

				RaisePropertyChanged("SelectedFunction");
				RaisePropertyChanged("ManualModeFunctions");
			}

			// If either cheek sits beyond its park position, the bend beam is homed whatever
			// function is selected.
			if (PLC.PLC.Instance.Service.Bending.LowerPosition > MachineConfigService.Instance.LowerParkPosition || 
				PLC.PLC.Instance.Service.Bending.UpperPosition > MachineConfigService.Instance.UpperParkPosition)
			{
				//handle homing of one of the bending cheeks
				_manualBendViewModel.HomeBendingBeam();

			}



		}


		/// <summary>
		/// The clamping and cut view models take this instance, which field initializers cannot
		/// reference, so they are built here.
		/// </summary>
		public ManualModeViewModel()
		{
			_manualClampingViewModel = new ManualClampingViewModel(this);
			_manualCutViewMode = new ManualCutViewModel(this);


			// Entry order is fixed: bend at index 0, cut at index 1 if enabled, and emboss after
			// them at index 1 or 2.
			ObservableCollection<ManualModeFunction> val = new ObservableCollection<ManualModeFunction>();
			ObservableCollection<ManualModeFunction> observableCollection = val;
			ManualModeFunction obj = new ManualModeFunction
			{
				Name = App.GetLocString("label_Bend"),
				Icon = Application.Current.TryFindResource("IconGeometry.Settings.General") as StreamGeometry,
				Image = App.ImageFromResource("bending.png"),
				ViewModel = ManualBendViewModel
			};
			observableCollection.Add(obj);
			ManualModeFunctions = val;
			if (MachineConfigService.Instance.ConfigData.Cutter.EnableCutter)
			{
				ObservableCollection<ManualModeFunction> manualModeFunctions = ManualModeFunctions;
				obj = new ManualModeFunction();
				obj.Name = App.GetLocString("label_Cut");
				obj.Icon = Application.Current.TryFindResource("IconGeometry.Settings.General") as StreamGeometry;
				obj.Image = App.ImageFromResource("cutting.png");
				obj.ViewModel = _manualCutViewMode;
				manualModeFunctions.Add(obj);
			}
			if (MachineConfigService.Instance.ConfigData.AppConfig.SoftwareLevel >= 2)
			{
				ObservableCollection<ManualModeFunction> manualModeFunctions2 = ManualModeFunctions;
				obj = new ManualModeFunction();
				obj.Name = Strings.label_Emboss;
				obj.Icon = Application.Current.TryFindResource("IconGeometry.Settings.General") as StreamGeometry;
				obj.Image = App.ImageFromResource("emboss.png");
				obj.ViewModel = ManualEmbossViewModel;
				manualModeFunctions2.Add(obj);
			}
			// This must run after _manualCutViewMode is created, because it reads CutterPos.
			UpdateFunctionState();
			PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;
			// The backing field is used so the PLC value is not echoed back to the PLC.
			_globalOverride = PLC.PLC.Instance.Service.Machine.GlobalOverride;
			Messenger.Default.Register<MaterialChangedMessage>(this, MaterialChanged);
			RaisePropertyChanged("GlobalOverride");
		}

		/// <summary>
		/// Keeps the bend and emboss views in step with the material currently selected in
		/// MaterialViewModel.
		/// </summary>
		private void MaterialChanged(MaterialChangedMessage m)
		{
			UpdateToolRadius();
			ManualBendViewModel.CurrentMaterial = MaterialViewModel.SelectedMaterial;
			ManualBendViewModel.UpdateView();
			ManualEmbossViewModel.CurrentMaterial = MaterialViewModel.SelectedMaterial;
			ManualEmbossViewModel.UpdateView();
		}

		private void Machine_MachineStateChanged(object sender, MachineStateChangedEventArgs e)
		{
			UpdateFunctionState();
		}

		/// <summary>
		/// Functions are enabled only when the machine is not in ERROR, EMO or INIT and CutterPos
		/// is at most 5. For example, a normal state with CutterPos 6 gives false.
		/// </summary>
		public void UpdateFunctionState()
		{
			IsFunctionEnabled = PLC.PLC.Instance.Service.Machine.MachineState != MainMachineState.ERROR &&
				PLC.PLC.Instance.Service.Machine.MachineState != MainMachineState.EMO &&
				PLC.PLC.Instance.Service.Machine.MachineState != MainMachineState.INIT &&
				_manualCutViewMode.CutterPos <= 5;
		}


		protected override void NavigateBack()
		{

			// Exit from manual mode
			PLC.PLC.Instance.Service.Machine.ManualMode = false;
			// Resetting the function alongside the mode flag means no manual function stays active
			// on the PLC after leaving.
			PLC.PLC.Instance.Service.Machine.ManualFunction = ManualFunction.Unknown;

			// Switch off upper and lower bending cheek
			PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, false, 0, false);
			PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Lower, false, 0, false);

			// Restore safety clamp force
			ExecuteProfileService.Default.UpdateClampForce(40);
			// Base navigation runs last, after all PLC writes.
			base.NavigateBack();
		}

		/// <summary>
		/// Homes only when the selected entry is bend and does nothing otherwise; it expects
		/// SelectedFunction to be set.
		/// </summary>
		private void Homing()
		{
			ManualBendViewModel manualBendViewModel = SelectedFunction.ViewModel as ManualBendViewModel;
			if (manualBendViewModel != null)
			{
				manualBendViewModel.HomeBendingBeam();
			}
		}

		private void GripperToggle()
		{
			PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandGripperToggle());
		}

		/// <summary>
		/// Sends a clamp move to 120.0 with a second argument of 70.0, but only when the clamp is
		/// below 120.0; at 120.0 or above no command is sent.
		/// </summary>
		private void OpenClamping()
		{
			if (PLC.PLC.Instance.Service.Clamping.Position < 120.0)
			{
				PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandClampingMove(120.0, 70.0));
			}
		}

		/// <summary>
		/// Nothing is sent while the table is interlocked. Otherwise the move toggles: a table that
		/// is out is sent to 0.0, and one that is in is sent to 400.0.
		/// </summary>
		private void MoveTable()
		{
			if (!PLC.PLC.Instance.Service.Table.TableInterlocked)
			{
				double num = 0.0;
				if (!PLC.PLC.Instance.Service.Table.TableOut)
				{
					num = 400.0;
				}
				PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandTableMove(num));
			}
		}

		/// <summary>
		/// Every read creates a new RelayCommand, which is why the SelectedFunction setter
		/// re-raises HomingCommand.
		/// </summary>
		public RelayCommand HomingCommand => new RelayCommand(Homing);

		public RelayCommand GripperToggleCommand => new RelayCommand(GripperToggle);

		public RelayCommand OpenClampingCommand => new RelayCommand(OpenClamping);

		public RelayCommand MoveTableCommand => new RelayCommand(MoveTable);
	}

}
