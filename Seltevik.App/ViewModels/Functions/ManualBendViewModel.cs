/*
 * Drives manual bending of the upper and lower cheeks. The operator picks one target angle:
 * AngleDown drives the upper cheek and AngleUp drives the lower cheek. UpdateView adds the
 * material overbend and the machine correction, caps the sum at MaxAngle and pushes it to the
 * PLC's manual bend mode. Setting either angle first zeroes the other, so only one cheek holds a
 * target. PLC beam-state events feed back the rounded actual angles and decide whether the pinch
 * and smart-bend buttons may be used. The EnablePinch and EnableSmartBend toggles send bend-path
 * change commands, and a bend limit message sets MaxAngle, capped at 150.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight.Messaging;

#endregion

namespace Seltevik.App.ViewModels.Functions
{
    public class ManualBendViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Material that supplies overbend, tool radius and thickness; while it is null, UpdateView
        /// sets both corrections to zero and the pinch and smart-bend toggles cannot stay on.
        /// </summary>
        private Seltevik.Core.Material.Material? _currentMaterial;
        private bool _upperSelected, _lowerSelected;
        /// <summary>
        /// Target angle for the lower cheek; 0 means no lower bend is requested.
        /// </summary>
        private double _angleUp;
        /// <summary>
        /// Target angle for the upper cheek; 0 means no upper bend is requested.
        /// </summary>
        private double _angleDown;
        /// <summary>
        /// Upper limit for both targets and for the corrected angles sent to the PLC.
        /// </summary>
        private double _maxAngle;
        /// <summary>
        /// Recomputed by UpdateView, except in pinch mode, where the last value is left in place.
        /// </summary>
        private double _correctionUp;
        private double _correctionDown;
        private bool _pinchButtonEnabled;
        private bool _smartBendButtonEnabled;
        private bool _enableSemiAutomatic;
        private bool _enablePinch;
        private bool _enableSmartBend;
        /// <summary>
        /// Rounded actual angle last reported for the lower cheek.
        /// </summary>
        private double _currentUp;
        /// <summary>
        /// Rounded actual angle last reported for the upper cheek.
        /// </summary>
        private double _currentDown;

        #endregion

        #region Properties

        public Seltevik.Core.Material.Material? CurrentMaterial
        {
            get => _currentMaterial;
            set
            {
                if (Equals(_currentMaterial, value))
                {
                    return;
                }

                RaisePropertyChanged(() => CurrentMaterial, ref _currentMaterial, value);
            }
        }

        public bool UpperSelected
        {
            get => _upperSelected;
            set
            {
                if (_upperSelected == value) return;
                RaisePropertyChanged(nameof(UpperSelected), ref _upperSelected, value);
            }
        }

        public bool LowerSelected
        {
            get => _lowerSelected;
            set
            {
                if (_lowerSelected == value) return;
                RaisePropertyChanged(nameof(LowerSelected), ref _lowerSelected, value);
            }
        }

        /// <summary>
        /// Setting a new value first zeroes AngleDown, so after the set only the lower side holds a
        /// target. A value above MaxAngle is stored as MaxAngle: with MaxAngle 150, setting 170
        /// stores 150. UpdateView then sends the new target.
        /// </summary>
        public double AngleUp
        {
            get => _angleUp;
            set
            {
                if (_angleUp == value)
                {
                    return;
                }

                AngleDown = 0;
                RaisePropertyChanged(() => UpDisabled);
                RaisePropertyChanged(() => AngleUp);

                if (value > MaxAngle)
                {
                    _angleUp = MaxAngle;
                }
                else
                {
                    _angleUp = value;
                    RaisePropertyChanged(() => UpDisabled);
                    RaisePropertyChanged(() => AngleUp);
                }

                UpdateView();
                if (AngleUp > MaxAngle)
                {
                    AngleUp = MaxAngle;
                }
            }
        }

        /// <summary>
        /// True while AngleUp is 0; once a lower target is set, it follows EnablePinch. It is
        /// raised again whenever AngleUp or EnablePinch changes.
        /// </summary>
        public bool UpDisabled
        {
            get => AngleUp != 0 ? EnablePinch : true;
        }

        public double AngleDown
        {
            get => _angleDown;
            set
            {
                if (_angleDown == value)
                {
                    return;
                }

                // Take AngleDown = 45 while AngleUp is 90. AngleUp = 0 runs its setter, whose
                // nested AngleDown = 0 returns at once because _angleDown is still 0. That setter
                // clears _angleUp and calls UpdateView, then _angleDown becomes 45 and UpdateView
                // runs again for the upper cheek.
                AngleUp = 0;
                RaisePropertyChanged(() => DownDisabled);
                RaisePropertyChanged(() => AngleDown);
                if (value > MaxAngle)
                {
                    _angleDown = MaxAngle;
                }
                else
                {
                    _angleDown = value;
                    RaisePropertyChanged(() => DownDisabled);
                    RaisePropertyChanged(() => AngleDown);
                }

                UpdateView();
            }
        }

        public double MaxAngle
        {
            get => _maxAngle;
            set
            {
                if (_maxAngle == value)
                {
                    return;
                }

                RaisePropertyChanged(() => MaxAngle, ref _maxAngle, value);
            }
        }

        public double CorrectionUp
        {
            get => _correctionUp;
            set
            {
                if (_correctionUp == value)
                {
                    return;
                }

                RaisePropertyChanged(() => CorrectionUp, ref _correctionUp, value);
            }
        }

        public double CorrectionDown
        {
            get => _correctionDown;
            set
            {
                if (_correctionDown == value)
                {
                    return;
                }

                RaisePropertyChanged(() => CorrectionDown, ref _correctionDown, value);
            }
        }

        public bool PinchButtonEnabled
        {
            get => _pinchButtonEnabled;
            set
            {
                if (_pinchButtonEnabled == value)
                {
                    return;
                }

                RaisePropertyChanged(() => PinchButtonEnabled, ref _pinchButtonEnabled, value);
            }
        }

        public bool SmartBendButtonEnabled
        {
            get => _smartBendButtonEnabled;
            set
            {
                if (_smartBendButtonEnabled == value)
                {
                    return;
                }

                RaisePropertyChanged(() => SmartBendButtonEnabled, ref _smartBendButtonEnabled, value);
            }
        }

        /// <summary>
        /// Passed on to UpdateManualBendMode, so changing this flag resends the current target to
        /// the PLC.
        /// </summary>
        public bool EnableSemiAutomatic
        {
            get => _enableSemiAutomatic;
            set
            {
                if (_enableSemiAutomatic == value) return;
                RaisePropertyChanged(nameof(EnableSemiAutomatic), ref _enableSemiAutomatic, value);
                UpdateView();
            }
        }

        /// <summary>
        /// The field is set before the notifications and before EnablePinching runs. EnablePinching
        /// may set EnablePinch back to false, which re-enters this setter and runs DisablePinching.
        /// </summary>
        public bool EnablePinch
        {
            get { return _enablePinch; }

            set
            {
                if (_enablePinch == value) return;

                _enablePinch = value;
                RaisePropertyChanged(nameof(UpDisabled));
                RaisePropertyChanged(nameof(DownDisabled));
                RaisePropertyChanged(nameof(EnablePinch));

                if (_enablePinch) EnablePinching();
                else DisablePinching();
            }
        }

        /// <summary>
        /// The field is set before EnableSmartBending runs. That method can reset the toggle to
        /// false, which re-enters this setter and calls DisableSmartBending.
        /// </summary>
        public bool EnableSmartBend
        {
            get { return _enableSmartBend; }
            set
            {
                if (_enableSmartBend == value) return;
                RaisePropertyChanged(nameof(EnableSmartBend), ref _enableSmartBend, value);

                if (_enableSmartBend) EnableSmartBending();
                else DisableSmartBending();
            }
        }


        /// <summary>
        /// True while AngleDown is 0; once an upper target is set, it follows EnablePinch.
        /// </summary>
        public bool DownDisabled
        {
            get => AngleDown != 0 ? EnablePinch : true;
        }


        /// <summary>
        /// Set from lower-cheek state events.
        /// </summary>
        public double CurrentUp
        {
            get => _currentUp;
            set
            {
                if (_currentUp == value)
                {
                    return;
                }

                RaisePropertyChanged(() => CurrentUp, ref _currentUp, value);
            }
        }

        /// <summary>
        /// Set from upper-cheek state events.
        /// </summary>
        public double CurrentDown
        {
            get => _currentDown;
            set
            {
                if (_currentDown == value)
                {
                    return;
                }

                RaisePropertyChanged(() => CurrentDown, ref _currentDown, value);
            }
        }

        #endregion

        #region Methods

        public void UpdateView()
        {
            // The change message is sent on every call, including pinch mode, before any
            // correction or PLC update.
            Messenger.Default.Send(new NotificationMessage("ManualBendChanged"));
            if (EnablePinch)
            {
                return; //no Overbending if pinch mode is enabled
            }

            // Each correction is the material overbend at the target angle plus the machine
            // correction table for that cheek. AngleDown uses UpperBending and AngleUp uses
            // LowerBending, and a zero angle gives a zero correction.
            if (CurrentMaterial != null)
            {
                CorrectionDown = AngleDown > 0
                    ? CurrentMaterial.MaterialBendInfo.GetOverbend(AngleDown) +
                      MachineConfigService.Instance.ConfigData.UpperBending.GetCorrection(AngleDown)
                    : 0;
                CorrectionUp = AngleUp > 0
                    ? CurrentMaterial.MaterialBendInfo.GetOverbend(AngleUp) +
                      MachineConfigService.Instance.ConfigData.LowerBending.GetCorrection(AngleUp)
                    : 0;
            }
            else
            {
                CorrectionUp = 0;
                CorrectionDown = 0;
            }

            // Only one cheek is enabled, and AngleDown wins if both are positive. For example,
            // AngleDown 90 with overbend 2 and correction 1 sends 93 to the upper cheek. With
            // AngleDown 149 the sum of 152 is capped at a MaxAngle of 150.
            if (AngleDown > 0)
            {
                double targetAngleDown = AngleDown + CorrectionDown;
                if (targetAngleDown > MaxAngle) targetAngleDown = MaxAngle;
                PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, true, targetAngleDown,
                    EnableSemiAutomatic);
            }
            else if (AngleUp > 0)
            {
                double targetAngleUp = AngleUp + CorrectionUp;  
                if (targetAngleUp > MaxAngle) targetAngleUp = MaxAngle;
                PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Lower, true, targetAngleUp,
                    EnableSemiAutomatic);
            }
            else
            {
                // With no target on either side, manual bend mode is switched off on both cheeks.
                PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Lower, false, 0, false);
                PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, false, 0, false);
            }
        }

        /// <summary>
        /// MaxAngle must be set before AngleUp; while MaxAngle is still 0, a value of 90 would be
        /// stored as 0. Setting AngleUp already runs UpdateView, which enables the lower cheek at
        /// 90 with zero correction, because no material is set yet.
        /// </summary>
        public ManualBendViewModel()
        {
            PLC.PLC.Instance.Service.Bending.BendingBeamStateChanged += Bending_BendingBeamStateChanged;
            MaxAngle = 150;
            UpperSelected = true;
            AngleUp = 90;
            Messenger.Default.Register<BendLimitChangedMessage>(this, BendLimitChanged);
        }

        /// <summary>
        /// The incoming limit is capped at 150: a limit of 170 gives 150, while 120 gives 120. A
        /// limit of 120 then lowers an AngleUp of 135 to 120 through its setter, which resends the
        /// target.
        /// </summary>
        private void BendLimitChanged(BendLimitChangedMessage m)
        {
            MaxAngle = m.MaxAngle < 150 ? m.MaxAngle : 150;
            if (AngleDown > MaxAngle) AngleDown = MaxAngle;
            if (AngleUp > MaxAngle) AngleUp = MaxAngle;     
        }

        private void Bending_BendingBeamStateChanged(object? sender, BendingBeamStateChangedEventArgs e)
        {
            // The upper cheek's angle goes to CurrentDown and the lower cheek's to CurrentUp,
            // matching which cheek each target drives.
            if (e.Position == BendCheekPosition.Upper)
            {
                CurrentDown = Math.Round(e.Data.ActualAngle);
            }
            else
            {
                CurrentUp = Math.Round(e.Data.ActualAngle);
            }

            // Pinch can be toggled only while both beams are home, or while it is already on, so
            // that it can be switched off.
            PinchButtonEnabled = (PLC.PLC.Instance.Service.Bending.UpperBendingState.InHomePosition &&
                                  PLC.PLC.Instance.Service.Bending.LowerBendingState.InHomePosition) || EnablePinch;
            // Only the cheek that just reported is checked against a MasterPosition below 100. The
            // flag can therefore change between events from the upper and lower cheek. It stays
            // true while smart bend is on.
            SmartBendButtonEnabled = (e.Position == BendCheekPosition.Upper &&
                                      PLC.PLC.Instance.Service.Bending.UpperBendingState.MasterPosition < 100) ||
                                     (e.Position == BendCheekPosition.Lower &&
                                      PLC.PLC.Instance.Service.Bending.LowerBendingState.MasterPosition < 100) ||
                                     EnableSmartBend;
        }

        /// <summary>
        /// Returns any beam whose master position is past its park position back to park. When both
        /// are past park, one synchronized command moves them together. Otherwise
        /// CommandBendingMoveC moves the single beam, with 1 used for the upper and 0 for the
        /// lower. If neither is past park, nothing is sent.
        /// </summary>
        public void HomeBendingBeam()
        {
            Command? command = null;
            if (PLC.PLC.Instance.Service.Bending.UpperBendingState.MasterPosition >
                MachineConfigService.Instance.UpperParkPosition &&
                PLC.PLC.Instance.Service.Bending.LowerBendingState.MasterPosition >
                MachineConfigService.Instance.LowerParkPosition)
                command = new CommandBendingMoveSync(MachineConfigService.Instance.LowerParkPosition, 90,
                    MachineConfigService.Instance.UpperParkPosition, 90);
            else if (PLC.PLC.Instance.Service.Bending.UpperBendingState.MasterPosition >
                     MachineConfigService.Instance.UpperParkPosition)
                command = new CommandBendingMoveC(1, MachineConfigService.Instance.UpperParkPosition, 90, false);
            else if (PLC.PLC.Instance.Service.Bending.LowerBendingState.MasterPosition >
                     MachineConfigService.Instance.LowerParkPosition)
                command = new CommandBendingMoveC(0, MachineConfigService.Instance.LowerParkPosition, 90, false);
            if (command != null) PLC.PLC.Instance.Service.CommandController.SendCommand(command);
        }

        /// <summary>
        /// Needs both beams home and a material, otherwise it switches EnablePinch back off. With a
        /// material present, that reset also runs DisablePinching. If the checks pass, it sends a
        /// pinch path for the upper cheek with the material thickness and opens the upper cheek's
        /// manual bend mode at 150.
        /// </summary>
        private void EnablePinching()
        {
            if (!PLC.PLC.Instance.Service.Bending.UpperBendingState.InHomePosition ||
                !PLC.PLC.Instance.Service.Bending.LowerBendingState.InHomePosition ||
                CurrentMaterial == null)
            {
                EnablePinch = false;
                return;
            }

            var cmd = new CommandBendingChangePath(BendCheekPosition.Upper, BendPathType.Pinch, -1,
                CurrentMaterial!.Thickness, 1.5);
            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
            PLC.PLC.Instance.Service.Bending.UpdateManualBendMode(BendCheekPosition.Upper, true, 150);
        }

        /// <summary>
        /// Restores the upper cheek's standard path with the material's tool radius; without a
        /// material nothing is sent.
        /// </summary>
        private void DisablePinching()
        {
            if (CurrentMaterial == null) return;
            var cmd = new CommandBendingChangePath(BendCheekPosition.Upper, BendPathType.Standard, 
                CurrentMaterial!.MaterialBendInfo.ToolRadius, CurrentMaterial.Thickness, 1.5);
            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
        }

        /// <summary>
        /// Without a material the toggle is reset to false. Otherwise a smart-bend path is sent to
        /// the upper cheek, then to the lower cheek.
        /// </summary>
        private void EnableSmartBending()
        {
            if (CurrentMaterial == null)
            {
                EnableSmartBend = false;
                return;
            }

            var cmd = new CommandBendingChangePath(BendCheekPosition.Upper, BendPathType.SmartBend, -10,
                 CurrentMaterial!.Thickness, 1.5);
            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
            cmd = new CommandBendingChangePath(BendCheekPosition.Lower, BendPathType.SmartBend, -10,
                CurrentMaterial.Thickness, 1.5);
            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
        }

        /// <summary>
        /// Restores standard paths with the material's tool radius on both cheeks, upper first;
        /// without a material nothing is sent.
        /// </summary>
        private void DisableSmartBending()
        {
            if (CurrentMaterial == null) return;
            var cmd = new CommandBendingChangePath(BendCheekPosition.Upper, BendPathType.Standard, 
                CurrentMaterial!.MaterialBendInfo.ToolRadius, CurrentMaterial!.Thickness, 1.5);
            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
            cmd = new CommandBendingChangePath(BendCheekPosition.Lower, BendPathType.Standard,
                CurrentMaterial.MaterialBendInfo.ToolRadius, CurrentMaterial.Thickness, 1.5);
            PLC.PLC.Instance.Service.CommandController.SendCommand(cmd);
        }

        #endregion
    }
}
