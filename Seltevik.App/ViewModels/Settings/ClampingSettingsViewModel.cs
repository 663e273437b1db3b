/*
 * Binds the clamping values in the Clamping section of the MachineConfigService singleton's
 * ConfigData. Each getter reads the live config, and each setter writes into it and then raises
 * PropertyChanged with the old and new values. The class keeps no fields, so the config is the
 * only state. Properties are independent of one another, and none of the setters check ranges or
 * cross-field order.
 */
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.Core.Util;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System.Windows;


namespace Seltevik.App.ViewModels.Settings
{
    public class ClampingSettingsViewModel : BaseViewModel
    {      
        /// <summary>
        /// Nothing here keeps CLAMPING_MANUAL_MIN or CLAMPING_SAFE_STOP below this value. Each of
        /// the three is written on its own.
        /// </summary>
        public double CLAMPING_MAX
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MAX;
            set
            {
                // Exact comparison: an equal value returns before any write or event. Otherwise
                // the new value is read back from the config after the write, so the event reports
                // what was stored.
                if (CLAMPING_MAX == value) return;
                var oldValue = CLAMPING_MAX;
                MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MAX = value;
                var newValue = CLAMPING_MAX;
                RaisePropertyChanged(nameof(CLAMPING_MAX), oldValue, newValue);
            }
        }

        /// <summary>
        /// Written without reference to CLAMPING_MAX. A value of 50 is accepted even if
        /// CLAMPING_MAX is 40.
        /// </summary>
        public double CLAMPING_MANUAL_MIN
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MANUAL_MIN;
            set
            {
                if (CLAMPING_MANUAL_MIN == value) return;
                var oldValue = CLAMPING_MANUAL_MIN;
                MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MANUAL_MIN = value;
                var newValue = CLAMPING_MANUAL_MIN;
                RaisePropertyChanged(nameof(CLAMPING_MANUAL_MIN), oldValue, newValue);
            }
        }

        public double CLAMPING_SAFE_STOP
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_SAFE_STOP;
            set
            {
                if (CLAMPING_SAFE_STOP == value) return;
                var oldValue = CLAMPING_SAFE_STOP;
                MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_SAFE_STOP = value;
                var newValue = CLAMPING_SAFE_STOP;
                RaisePropertyChanged(nameof(CLAMPING_SAFE_STOP), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// The four hem offsets (open, closed, teardrop, pinch) are separate fields of the Clamping
        /// section, and each setter touches only its own field.
        /// </summary>
        public double HemOffsetOpen
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.HemOffsetOpen;
            set
            {
                if (HemOffsetOpen == value) return;
                var oldValue = HemOffsetOpen;
                MachineConfigService.Instance.ConfigData.Clamping.HemOffsetOpen = value;
                var newValue = HemOffsetOpen;
                RaisePropertyChanged(nameof(HemOffsetOpen), oldValue, newValue);
            }
        }
        
        public double HemOffsetClosed
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.HemOffsetClosed;
            set
            {
                if (HemOffsetClosed == value) return;
                var oldValue = HemOffsetClosed;
                MachineConfigService.Instance.ConfigData.Clamping.HemOffsetClosed = value;
                var newValue = HemOffsetClosed;
                RaisePropertyChanged(nameof(HemOffsetClosed), oldValue, newValue);
            }
        }
        public double HemOffsetTeardrop
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.HemOffsetTeardrop;
            set
            {
                if (HemOffsetTeardrop == value) return;
                var oldValue = HemOffsetTeardrop;
                MachineConfigService.Instance.ConfigData.Clamping.HemOffsetTeardrop = value;
                var newValue = HemOffsetTeardrop;
                RaisePropertyChanged(nameof(HemOffsetTeardrop), oldValue, newValue);
            }
        }

        /// <summary>
        /// Setting this changes HemOffsetPinch only. The pinch settings in the bending view model
        /// are stored in a different config section.
        /// </summary>
        public double HemOffsetPinch
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.HemOffsetPinch;
            set
            {
                if (HemOffsetPinch == value) return;
                var oldValue = HemOffsetPinch;
                MachineConfigService.Instance.ConfigData.Clamping.HemOffsetPinch = value;
                var newValue = HemOffsetPinch;
                RaisePropertyChanged(nameof(HemOffsetPinch), oldValue, newValue);
            }
        }

        /// <summary>
        /// This is a bool flag in the Clamping section. Re-setting the same value raises no event.
        /// </summary>
        public bool RadiusClampingBeam_2mm
        {
            get => MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm;
            set
            {
                if (RadiusClampingBeam_2mm == value) return;
                var oldValue = RadiusClampingBeam_2mm;
                MachineConfigService.Instance.ConfigData.Clamping.RadiusClampingBeam_2mm = value;
                var newValue = RadiusClampingBeam_2mm;
                RaisePropertyChanged(nameof(RadiusClampingBeam_2mm), oldValue, newValue);
            }
        }

        
  
    }
}
