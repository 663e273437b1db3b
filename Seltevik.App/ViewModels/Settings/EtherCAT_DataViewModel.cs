/*
 * Shows EtherCAT diagnostic status from the PLC and starts a firmware update for one device.
 * ReadDiagnosticStatusDataCommand empties the device list and asks the PLC diagnostic service for
 * a read. The handler attached in the constructor then copies the service's DiagnosticStatusData
 * into the bindable properties and rebuilds DeviceStates. The user picks a row and a file through
 * SelectFileCommand, and UpdateFirmwareCommand checks both before handing them to the service.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.Views.Dialogs;
using Seltevik.PLC;
using Seltevik.PLC.Data.Diagnostic;
using GalaSoft.MvvmLight.Command;
using WPFLocalizeExtension.Engine;
using NotificationManager = Notification.Wpf.NotificationManager;
using NotificationType = Notification.Wpf.NotificationType;

namespace Seltevik.App.ViewModels.Settings
{
    internal class EtherCAT_DataViewModel : BaseViewModel
    {
        private bool     _isValid;
        private string   _netId;
        private string   _deviceNetId;
        private uint     _numberOfDevices;
        private ObservableCollection<DeviceStateViewModel> _deviceStates = new ObservableCollection<DeviceStateViewModel>();
        /// <summary>
        /// Each setter returns early on an equal value, reads the old value, stores the new one and
        /// reads it back, so the notification carries both. Setting the same value twice raises
        /// nothing.
        /// </summary>
        public bool   IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value) return;
                var onValueChanging = IsValid;
                _isValid = value;
                var onValueChanged = IsValid;
                RaisePropertyChanged(nameof(IsValid), onValueChanging, onValueChanged);
            }
        }
        public string NetId
        {
            get => _netId;
            set
            {
                // The comparison is ordinal, so a change of letter case alone, such as "a" to "A",
                // still counts as a change and raises the notification.
                if (string.Equals(_netId, value, StringComparison.Ordinal)) return;
                var onValueChanging = NetId;
                _netId = value;
                var onValueChanged = NetId;
                RaisePropertyChanged(nameof(NetId), onValueChanging, onValueChanged);
            }
        }
        public string DeviceNetId
        {
            get => _deviceNetId;
            set
            {
                if (string.Equals(_deviceNetId, value, StringComparison.Ordinal)) return;
                var onValueChanging = DeviceNetId;
                _deviceNetId = value;
                var onValueChanged = DeviceNetId;
                RaisePropertyChanged(nameof(DeviceNetId), onValueChanging, onValueChanged);
            }
        }
        public uint NumberOfDevices
        {
            get => _numberOfDevices;
            set
            {
                if (_numberOfDevices == value) return;
                var onValueChanging =NumberOfDevices;
                _numberOfDevices = value;
                var onValueChanged = NumberOfDevices;
                RaisePropertyChanged(nameof(NumberOfDevices), onValueChanging, onValueChanged);
            }
        }
        public ObservableCollection<DeviceStateViewModel> DeviceStates 
        {
            get => _deviceStates;
            set
            {
                if (Equals(_deviceStates, value)) return;
                var onValueChanging = DeviceStates;
                // Before the field changes, this also raises a notification named after
                // ReadDiagnosticStatusDataCommand. That property builds a new RelayCommand on
                // every read, so a binding that re-reads it gets a new instance.
                RaisePropertyChanged(nameof(ReadDiagnosticStatusDataCommand));
                _deviceStates = value;
                var onValueChanged = DeviceStates;
                RaisePropertyChanged(nameof(DeviceStates), onValueChanging, onValueChanged);
            }
        }

        private DeviceStateViewModel _selectedDevice;
        public DeviceStateViewModel SelectedDevice
        {
            get=> _selectedDevice;
            set
            {
                if (Equals(_selectedDevice, value)) return;
                var onValueChanging = SelectedDevice;
                // As with DeviceStates, bindings on UpdateFirmwareCommand are told to fetch a
                // fresh command object before the new selection is stored and announced.
                RaisePropertyChanged(nameof(UpdateFirmwareCommand));
                _selectedDevice = value;
                var onValueChanged = SelectedDevice;
                RaisePropertyChanged(nameof(SelectedDevice), onValueChanging, onValueChanged);
               
            }
        }

        /// <summary>
        /// This text is shown until a file is picked. UpdateFirmware's File.Exists check runs
        /// against whatever string is held here.
        /// </summary>
        private string _selectedFile = "Not file selected...";

        public string SelectedFile
        {
            get => _selectedFile;
            set
            {
                if (string.Equals(_selectedFile, value, StringComparison.Ordinal)) return;
                var onValueChanging = SelectedFile;
                RaisePropertyChanged(nameof(UpdateFirmwareCommand));
                _selectedFile = value;
                var onValueChanged = SelectedFile;
                RaisePropertyChanged(nameof(SelectedFile), onValueChanging, onValueChanged);
                
            }
        }
        /// <summary>
        /// This is read from AccessService on every get. The class raises no notification for it,
        /// so the view sees a new value only when it reads the property again.
        /// </summary>
        public Visibility AdminVisible
        {
            get => AccessService.Default.AdminVisible;
        }

        public EtherCAT_DataViewModel()
        {
            // The handler is attached to the PLC singleton's diagnostic service, so every
            // completed read refreshes this instance, whichever caller started the read.
            PLC.PLC.Instance.Service.Diagnostic.DiagnosticDataRead += Diagnostic_DiagnosticDataRead;
        }

        private void Diagnostic_DiagnosticDataRead(object sender, EventArgs e)
        {
            // The scalar properties are set on whatever thread raised the event. Only the
            // collection work goes to the UI dispatcher, because WPF requires a bound
            // ObservableCollection to be changed on that thread.
            var data = PLC.PLC.Instance.Service.Diagnostic.DiagnosticStatusData;
            IsValid = data.IsValid;
            NetId = data.NetId;
            DeviceNetId = data.DeviceNetId;
            NumberOfDevices = data.NumberOfDevices;
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceStates.Clear();
                // This copies the first NumberOfDevices entries of data.DeviceStates, which must
                // hold at least that many. For 3, entries 0, 1 and 2 become three new rows; for 0
                // the list stays empty.
                for (int index = 0; index < NumberOfDevices; index++)
                {
                    DeviceStates.Add(new DeviceStateViewModel
                    {
                        Addr = data.DeviceStates[index].Addr,
                        Name = data.DeviceStates[index].Name,
                        State = data.DeviceStates[index].State,
                        ProductCode = data.DeviceStates[index].ProductCode,
                        SoftwareVersion = data.DeviceStates[index].SoftwareVersion,
                        HardwareVersion = data.DeviceStates[index].HardwareVersion
                    });
                }
            });
        }

        /// <summary>
        /// There is no CanExecute, so these commands are always enabled and each does its own
        /// checks when run.
        /// </summary>
        public  RelayCommand ReadDiagnosticStatusDataCommand => new RelayCommand(ReadDiagnosticStatusData);
        public  RelayCommand UpdateFirmwareCommand => new RelayCommand(UpdateFirmware);

        public  RelayCommand SelectFileCommand => new RelayCommand(SelectFile);

        private  void ReadDiagnosticStatusData()
        {
            // Clearing first removes stale rows at once, and the list stays empty until
            // DiagnosticDataRead fires and the handler refills it.
            DeviceStates.Clear();
            PLC.PLC.Instance.Service.Diagnostic.ReadDiagnosticStatusData();
        }
        private  void UpdateFirmware()
        {
            NotificationManager notificationManager = new NotificationManager();
            // The checks run in order: file, then device, then version. The first one that fails
            // shows an error toast at the top centre and returns before anything reaches the PLC.
            if (!File.Exists(SelectedFile))
            {
                notificationManager.Show("FW-Update", "Select valid Firmware file first",
                    NotificationType.Error, "TopCenter");
                return;
            }

            if (SelectedDevice == null)
            {
                notificationManager.Show("FW-Update", "Select device first",
                    NotificationType.Error, "TopCenter");
                return;
            }

            // A device that reports an empty SoftwareVersion is refused.
            if (SelectedDevice.SoftwareVersion == "")
            {
                notificationManager.Show("FW-Update", "Select device can not be updated",
                    NotificationType.Error, "TopCenter");
                return;
            }
            PLC.PLC.Instance.Service.Diagnostic.UpdateFirmware(new FirmwareUpdateData
            {
                DeviceAddr = SelectedDevice.Addr,
                FilePath = SelectedFile,
                ProductCode = SelectedDevice.ProductCode
            });
            // The dialog opens only after the request has gone to the service. It is modal and
            // offers only a Cancel button.
            FwUpdateDialogViewModel viewModel = new FwUpdateDialogViewModel();
            FwUpdateDialogView view = new FwUpdateDialogView { DataContext = viewModel };
            var result = DialogService.ShowDialog("Firmware Update", view, viewModel, DialogButtonsType.Cancel);


        }
        private  void SelectFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Firmware files (*.efw)|*.efw|All files (*.*)|*.*";
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true stores the path. Cancelling or
            // closing the dialog keeps the earlier selection, and the filter lists .efw first, so
            // that is the default choice.
            if (result == true)
            {
                SelectedFile = dialog.FileName;
            }
        }
    }
}
