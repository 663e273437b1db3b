/*
 * Maps bending settings onto bindable properties. The values live in three sections of the
 * ConfigData held by the MachineConfigService singleton: LowerBending, UpperBending and Bending.
 * The class keeps no copy of any value. Every getter reads the live config on each call, and every
 * setter writes straight into it and then raises PropertyChanged with the old and new values. A
 * change that other code makes to ConfigData shows up on the next read, but this class sends no
 * notification for it.
 */
using Seltevik.App.Core;
using Seltevik.App.ViewModels.Controls;
using GalaSoft.MvvmLight.Command;


using System.Windows;
using Seltevik.Config;
using Seltevik.Core.Util;

namespace Seltevik.App.ViewModels.Settings
{
    public class BendingSettingsViewModel : BaseViewModel
    {
      
        
        /// <summary>
        /// Reads AngleOffsetSmartBend from the LowerBending section. The Upper property below reads
        /// the field of the same name from UpperBending, so the suffix is the only thing that tells
        /// the two apart.
        /// </summary>
        public double AngleOffsetSmartBendLower
        {
            get => MachineConfigService.Instance.ConfigData.LowerBending.AngleOffsetSmartBend;
            // Setter steps shared by every property here: compare through the getter and return on
            // an equal value, write into ConfigData, then read back for the new value. The
            // comparison is exact, so 0.1 + 0.2 versus 0.3 counts as a change.
            set
            {
                if (AngleOffsetSmartBendLower == value) return;
                var oldValue = AngleOffsetSmartBendLower;
                MachineConfigService.Instance.ConfigData.LowerBending.AngleOffsetSmartBend = value;
                var newValue = AngleOffsetSmartBendLower;
                RaisePropertyChanged(nameof(AngleOffsetSmartBendLower), oldValue, newValue);
            }
        }
        
        //upper
        public double AngleOffsetSmartBendUpper
        {
                   // Same field name as the lower property, but read from UpperBending.
                   get => MachineConfigService.Instance.ConfigData.UpperBending.AngleOffsetSmartBend;
            set
            {
                if (AngleOffsetSmartBendUpper == value) return;
                var oldValue = AngleOffsetSmartBendUpper;
                MachineConfigService.Instance.ConfigData.UpperBending.AngleOffsetSmartBend = value;
                var newValue = AngleOffsetSmartBendUpper;
                RaisePropertyChanged(nameof(AngleOffsetSmartBendUpper), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// Maps to UpperBending.PinchDistance. The Upper suffix appears only in this view model
        /// name.
        /// </summary>
        public double PinchDistanceUpper
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.PinchDistance;
            set
            {
                if (PinchDistanceUpper == value) return;
                var oldValue = PinchDistanceUpper;
                MachineConfigService.Instance.ConfigData.UpperBending.PinchDistance = value;
                var newValue = PinchDistanceUpper;
                RaisePropertyChanged(nameof(PinchDistanceUpper), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// This has no Upper suffix, yet like the pinch and SmartHem properties that follow, it
        /// reads and writes the UpperBending section.
        /// </summary>
        public double PinchGripperOffset
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.PinchGripperOffset;
            set
            {
                if (PinchGripperOffset == value) return;
                var oldValue = PinchGripperOffset;
                MachineConfigService.Instance.ConfigData.UpperBending.PinchGripperOffset = value;
                var newValue = PinchGripperOffset;
                RaisePropertyChanged(nameof(PinchGripperOffset), oldValue, newValue);
            }
        }
        
        
        /// <summary>
        /// Writes go to UpperBending only. No lower counterpart exists in this class.
        /// </summary>
        public double PinchClampingOffset
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.PinchClampingOffset;
            set
            {
                if (PinchClampingOffset == value) return;
                var oldValue = PinchClampingOffset;
                MachineConfigService.Instance.ConfigData.UpperBending.PinchClampingOffset = value;
                var newValue = PinchClampingOffset;
                RaisePropertyChanged(nameof(PinchClampingOffset), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// Accepts any double. No check against the start positions or limits is made here.
        /// </summary>
        public double PinchStartPos
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.PinchStartPos;
            set
            {
                if (PinchStartPos == value) return;
                var oldValue = PinchStartPos;
                MachineConfigService.Instance.ConfigData.UpperBending.PinchStartPos = value;
                var newValue = PinchStartPos;
                RaisePropertyChanged(nameof(PinchStartPos), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// For a bool the early return means that re-checking an already ticked box raises no
        /// event.
        /// </summary>
        public bool PinchOpenGripper
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.PinchOpenGripper;
            set
            {
                if (PinchOpenGripper == value) return;
                var oldValue = PinchOpenGripper;
                MachineConfigService.Instance.ConfigData.UpperBending.PinchOpenGripper = value;
                var newValue = PinchOpenGripper;
                RaisePropertyChanged(nameof(PinchOpenGripper), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// The SmartHem settings, like the pinch settings above, all live in UpperBending.
        /// </summary>
        public double SmartHemGripperOffset
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.SmartHemGripperOffset;
            set
            {
                if (SmartHemGripperOffset == value) return;
                var oldValue = SmartHemGripperOffset;
                MachineConfigService.Instance.ConfigData.UpperBending.SmartHemGripperOffset = value;
                var newValue = SmartHemGripperOffset;
                RaisePropertyChanged(nameof(SmartHemGripperOffset), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// The value is stored exactly as entered. No conversion or rounding is applied.
        /// </summary>
        public double SmartHemPrePosition
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.SmartHemPrePosition;
            set
            {
                if (SmartHemPrePosition == value) return;
                var oldValue = SmartHemPrePosition;
                MachineConfigService.Instance.ConfigData.UpperBending.SmartHemPrePosition = value;
                var newValue = SmartHemPrePosition;
                RaisePropertyChanged(nameof(SmartHemPrePosition), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// This is a bool stored in UpperBending. It follows the same change check and notification
        /// steps as the doubles.
        /// </summary>
        public bool SmartHemDisableGripper
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.SmartHemDisableGripper;
            set
            {
                if (SmartHemDisableGripper == value) return;
                var oldValue = SmartHemDisableGripper;
                MachineConfigService.Instance.ConfigData.UpperBending.SmartHemDisableGripper = value;
                var newValue = SmartHemDisableGripper;
                RaisePropertyChanged(nameof(SmartHemDisableGripper), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// This has no Upper suffix but maps to UpperBending.MaxAxisOffset.
        /// </summary>
        public double MaxAxisOffset
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.MaxAxisOffset;
            set
            {
                if (MaxAxisOffset == value) return;
                var oldValue = MaxAxisOffset;
                MachineConfigService.Instance.ConfigData.UpperBending.MaxAxisOffset = value;
                var newValue = MaxAxisOffset;
                RaisePropertyChanged(nameof(MaxAxisOffset), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// Maps to UpperBending.MaxCurrentBend20. The digits are part of the config field name.
        /// </summary>
        public double MaxCurrentBend20
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.MaxCurrentBend20;
            set
            {
                if (MaxCurrentBend20 == value) return;
                var oldValue = MaxCurrentBend20;
                MachineConfigService.Instance.ConfigData.UpperBending.MaxCurrentBend20 = value;
                var newValue = MaxCurrentBend20;
                RaisePropertyChanged(nameof(MaxCurrentBend20), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// Paired with MaxCurrentBend20 and stored alongside it in UpperBending.
        /// </summary>
        public double MaxCurrentBendPinch
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.MaxCurrentBendPinch;
            set
            {
                if (MaxCurrentBendPinch == value) return;
                var oldValue = MaxCurrentBendPinch;
                MachineConfigService.Instance.ConfigData.UpperBending.MaxCurrentBendPinch = value;
                var newValue = MaxCurrentBendPinch;
                RaisePropertyChanged(nameof(MaxCurrentBendPinch), oldValue, newValue);
            }
        }

        

        /// <summary>
        /// This is the only property read from the shared Bending section rather than from the
        /// upper or lower section.
        /// </summary>
        public double DefaultZeroPoint
        {
            get => MachineConfigService.Instance.ConfigData.Bending.DefaultZeroPoint;
            set
            {
                if (DefaultZeroPoint == value) return;
                var oldValue = DefaultZeroPoint;
                MachineConfigService.Instance.ConfigData.Bending.DefaultZeroPoint = value;
                var newValue = DefaultZeroPoint;
                RaisePropertyChanged(nameof(DefaultZeroPoint), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// The lower and upper start positions below share the config field name BendStartPosition
        /// but come from different sections, so editing one never changes the other.
        /// </summary>
        public double LowerBendStartPosition
        {
            get => MachineConfigService.Instance.ConfigData.LowerBending.BendStartPosition;
            set
            {
                if (LowerBendStartPosition == value) return;
                var oldValue = LowerBendStartPosition;
                MachineConfigService.Instance.ConfigData.LowerBending.BendStartPosition = value;
                var newValue = LowerBendStartPosition;
                RaisePropertyChanged(nameof(LowerBendStartPosition), oldValue, newValue);
            }
        }
        
        /// <summary>
        /// Reads UpperBending.BendStartPosition. Its lower counterpart is the property above.
        /// </summary>
        public double UpperBendStartPosition
        {
            get => MachineConfigService.Instance.ConfigData.UpperBending.BendStartPosition;
            set
            {
                if (UpperBendStartPosition == value) return;
                var oldValue = UpperBendStartPosition;
                MachineConfigService.Instance.ConfigData.UpperBending.BendStartPosition = value;
                var newValue = UpperBendStartPosition;
                RaisePropertyChanged(nameof(UpperBendStartPosition), oldValue, newValue);
            }
        }
    }
}
