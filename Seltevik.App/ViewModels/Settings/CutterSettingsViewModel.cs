/*
 * Edits the Cutter section of the MachineConfigService singleton's ConfigData through bindable
 * properties. Each getter reads the live config, and each setter writes into it and raises
 * PropertyChanged with the old and new values. Within this class, the only call that reaches the
 * PLC is DownloadCommand. It takes the Cutting service from the PLC singleton and asks it to
 * download its config, so changing a property alone only changes ConfigData.
 */
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.Core.Util;
using Seltevik.PLC;
using Seltevik.PLC.Beckhoff;

using GalaSoft.MvvmLight.Command;


using System.Windows;


namespace Seltevik.App.ViewModels.Settings
{
    public class CutterSettingsViewModel : BaseViewModel
    {
        public double Distance
        {
            get => MachineConfigService.Instance.ConfigData.Cutter.Distance;
            set
            {
                // Exact double comparison. An equal value returns before the write, and no event
                // fires.
                if (Distance == value) return;
                var oldValue = Distance;
                MachineConfigService.Instance.ConfigData.Cutter.Distance = value;
                var newValue = Distance;
                RaisePropertyChanged(nameof(Distance), oldValue, newValue);
            }
        }

        /// <summary>
        /// The three bools below are written independently. Setting EnableCutBend does not change
        /// EnableCutter.
        /// </summary>
        public bool EnableCutBend
        {
            get => MachineConfigService.Instance.ConfigData.Cutter.EnableCutBend;
            set
            {
                if (EnableCutBend == value) return;
                var oldValue = EnableCutBend;
                MachineConfigService.Instance.ConfigData.Cutter.EnableCutBend = value;
                var newValue = EnableCutBend;
                RaisePropertyChanged(nameof(EnableCutBend), oldValue, newValue);
            }
        }

        public bool EnableCutter
        {
            get => MachineConfigService.Instance.ConfigData.Cutter.EnableCutter;
            set
            {
                if (EnableCutter == value) return;
                var oldValue = EnableCutter;
                MachineConfigService.Instance.ConfigData.Cutter.EnableCutter = value;
                var newValue = EnableCutter;
                RaisePropertyChanged(nameof(EnableCutter), oldValue, newValue);
            }
        }

        public bool EnableCuttingGap
        {
            get => MachineConfigService.Instance.ConfigData.Cutter.EnableCuttingGap;
            set
            {
                if (EnableCuttingGap == value) return;
                var oldValue = EnableCuttingGap;
                MachineConfigService.Instance.ConfigData.Cutter.EnableCuttingGap = value;
                var newValue = EnableCuttingGap;
                RaisePropertyChanged(nameof(EnableCuttingGap), oldValue, newValue);
            }
        }

        /// <summary>
        /// Accepts any double. No check against MaxLength or other values is done here.
        /// </summary>
        public double MaxThicknessCutBend
        {
            get => MachineConfigService.Instance.ConfigData.Cutter.MaxThicknessCutBend;
            set
            {
                if (MaxThicknessCutBend == value) return;
                var oldValue = MaxThicknessCutBend;
                MachineConfigService.Instance.ConfigData.Cutter.MaxThicknessCutBend = value;
                var newValue = MaxThicknessCutBend;
                RaisePropertyChanged(nameof(MaxThicknessCutBend), oldValue, newValue);
            }
        }

        public double MaxLength
        {
            get => MachineConfigService.Instance.ConfigData.Cutter.MaxLength;
            set
            {
                if (MaxLength == value) return;
                var oldValue = MaxLength;
                MachineConfigService.Instance.ConfigData.Cutter.MaxLength = value;
                var newValue = MaxLength;
                RaisePropertyChanged(nameof(MaxLength), oldValue, newValue);
            }
        }


        /// <summary>
        /// The getter builds a new RelayCommand on every read, so each binding lookup gets a
        /// separate instance wrapping the same Download method.
        /// </summary>
        public RelayCommand DownloadCommand { get => new RelayCommand(Download);  }
        private void Download()
        {
            // This is a direct cast, not an as-cast. If Cutting is not a
            // BeckhoffCuttingController, an InvalidCastException is thrown and DownloadConfig is
            // never reached.
            var cuttingController = (BeckhoffCuttingController)PLC.PLC.Instance.Service.Cutting;
            cuttingController.DownloadConfig();
        }

    }
}
