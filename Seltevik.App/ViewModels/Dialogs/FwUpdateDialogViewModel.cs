/*
 * Starts a firmware update on the PLC and follows it through the diagnostic data event. Start
 * disables the start control, removes the dialog buttons and asks the diagnostic service to begin.
 * Each DiagnosticDataRead then copies the progress while the update flag is set. Once the flag
 * drops, it sets ReturnValue to true and offers Close.
 */
using System;
using Seltevik.App.Core;
using Seltevik.PLC;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Dialogs
{
	public class FwUpdateDialogViewModel : DialogViewModel
	{
		
		public bool StartEnabled
		{
			get { return _startEnabled; }
			set
			{
				if (_startEnabled == value) return;
				_startEnabled = value;
				RaisePropertyChanged("StartEnabled");
			}
		}
		private bool _startEnabled;



		public double Progress
		{
			get { return _progress; }
			set
			{
				if (_progress == value) return;
				_progress = value;
				RaisePropertyChanged("Progress");
			}
		}
		private double _progress;

		public bool UpdateRunning
		{
			get { return _updateRunning; }
			set
			{
				if (_updateRunning == value) return;
				_updateRunning = value;
				RaisePropertyChanged("UpdateRunning");
			}
		}
		private bool _updateRunning;

		public string Message
		{
			get { return _message; }
			set
			{
				if (string.Equals(_message, value, StringComparison.Ordinal)) return;
				_message = value;
				RaisePropertyChanged("Message");
			}
		}
		private string _message;

		public FwUpdateDialogViewModel()
		{
			// Before Start, only Cancel is offered.
			DialogButtonsType = DialogButtonsType.Cancel;
			StartEnabled = true;
			Message = "Progress";
			PLC.PLC.Instance.Service.Diagnostic.DiagnosticDataRead += Diagnostic_DiagnosticDataRead;
		}

		/// <summary>
		/// UpdateRunning latches true and is never reset, so completion needs one read with the
		/// flag set followed by one with it cleared. An update that starts and ends between two
		/// reads is never reported finished, and every read after completion repeats the finished
		/// branch.
		/// </summary>
		private void Diagnostic_DiagnosticDataRead(object sender, EventArgs e)
		{
			if (PLC.PLC.Instance.Service.Diagnostic.DiagnosticStatusData.FW_UpdateRunning)
			{
				Progress = PLC.PLC.Instance.Service.Diagnostic.DiagnosticStatusData.FW_UpdateProgress;
				UpdateRunning = true;
			}

			if (UpdateRunning && !PLC.PLC.Instance.Service.Diagnostic.DiagnosticStatusData.FW_UpdateRunning)
			{
				ReturnValue = true;
				DialogButtonsType = DialogButtonsType.Close;
				Message = "* * * Update finished * * *";
			}
		}

		#region Commands

		public RelayCommand StartCommand
		{
			get { return new RelayCommand(Start); }
		}

		private void Start()
		{
			StartEnabled = false;
			DialogButtonsType = DialogButtonsType.None;
			Message = "Updating firmware...";

			PLC.PLC.Instance.Service.Diagnostic.StartFwUpdate();
		}

		#endregion Commands
	}
}
