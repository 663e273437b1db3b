/*
 * Drives machine setup: reference runs for each axis, bend correction tables, transport mode,
 * switch-off and license activation. Referencing goes through a PlcObject bound to the PLC's setup
 * data. Each reference command reads that data, sets a target position and/or a Do flag, and
 * writes it back. Machine-state and clamping events keep ManualModeEnabled, ReferenceEnabled and
 * ClampingPosition in step with the PLC. CheckLicense turns the PLC's license state into
 * LicenseText and Days. The bend corrections are edited as arrays and written into the config only
 * by ApplyValues.
 */
using Seltevik.App.Core;
using Seltevik.App.Views.Dialogs;
using Seltevik.Config;
using Seltevik.PLC;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Util;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading;

namespace Seltevik.App.ViewModels.Settings
{
    public class MachineSetupViewModel : BaseViewModel
    {
        public MachineSetupViewModel()
        {
            // The editable correction arrays start from the config's bending data. Edits reach the
            // config only through ApplyValues.
            UpperBendCorrection = MachineConfigService.Instance.ConfigData.UpperBending.ToArray();
            LowerBendCorrection = MachineConfigService.Instance.ConfigData.LowerBending.ToArray();

            // Manual mode follows the PLC's Ready state, and reference is enabled only while the
            // machine is not ready. The state-change handler keeps both in the same relation.
            ManualModeEnabled = PLC.PLC.Instance.Service.Machine.Ready;
            ReferenceEnabled = !ManualModeEnabled;

            PLC.PLC.Instance.Service.Machine.MachineStateChanged += Machine_MachineStateChanged;

            // This object is bound to the PLC symbol path given, and every reference command here
            // shares it.
            _setupControl = new PlcObject<MachineSetupControl>("global.Machine.SetupData");

            ClampingPosition = PLC.PLC.Instance.Service.Clamping.Position;
            PLC.PLC.Instance.Service.Clamping.ClampingStateChanged += Clamping_ClampingStateChanged;

            CheckLicense();
        }

        private void CheckLicense()
        {
            if (PLC.PLC.Instance.Service.Machine.IsLicenced)
            {
                LicenseText = "Lizenz - Gültige Lizenz vorhanden";
                // A Days value of -1 marks a productive license. The unlicensed branch leaves Days
                // as it was, 90 by default.
                Days = -1;
            }
            else
            {
                LicenseText = "Lizenz - Testlizenz aktiv";
            }
        }

        private void Clamping_ClampingStateChanged(object sender, PLC.Data.ClampingStateChangedEventArgs e)
        {
            // This follows the PLC's actual clamping position. The constructor seeds the same
            // value before subscribing to the event.
            ClampingPosition = e.ClampingState.ActualPosition;
        }

        private void Machine_MachineStateChanged(object sender, MachineStateChangedEventArgs e)
        {
            ManualModeEnabled = e.StateData.Ready;
            ReferenceEnabled = !ManualModeEnabled;
        }

        private bool manualModeEnabled;
        public bool ManualModeEnabled
        {
            get => manualModeEnabled;
            set
            {
                if(manualModeEnabled != value)
                {
                    RaisePropertyChanged(nameof(ManualModeEnabled), () =>
                    {
                        manualModeEnabled = value;
                    });
                }
            }
        }

        private bool referenceEnabled;
        public bool ReferenceEnabled
        {
            get => referenceEnabled;
            set
            {
                if (referenceEnabled != value)
                {
                    RaisePropertyChanged(nameof(ReferenceEnabled), () =>
                    {
                        referenceEnabled = value;
                    });
                }
            }
        }

        /// <summary>
        /// The default reference positions are 30 for the gripper, 15 for clamping and 0 for the
        /// cutter. They apply until the user edits them.
        /// </summary>
        private double gripperReferencePosition = 30;
        public double GripperReferencePosition
        {
            get => gripperReferencePosition;
            set
            {
                if(gripperReferencePosition != value)
                {
                    // This also raises a change for the command that uses this position, so
                    // bindings fetch a fresh command instance.
                    RaisePropertyChanged(nameof(GripperReferenceCommand), () =>
                    {
                        RaisePropertyChanged(nameof(GripperReferencePosition), () =>
                        {
                            gripperReferencePosition = value;
                        });
                    });
                }
            }
        }

        private double clampingReferencePosition = 15;
        public double ClampingReferencePosition
        {
            get => clampingReferencePosition;
            set
            {
                if (clampingReferencePosition != value)
                {
                    RaisePropertyChanged(nameof(ClampingReferenceCommand), () =>
                    {
                        RaisePropertyChanged(nameof(ClampingReferencePosition), () =>
                        {
                            clampingReferencePosition = value;
                        });
                    });
                }
            }
        }

        private double cuttingReferencePosition = 0;
        public double CuttingReferencePosition
        {
            get => cuttingReferencePosition;
            set
            {
                if (cuttingReferencePosition != value)
                {
                    RaisePropertyChanged(nameof(CuttingReferenceCommand), () =>
                    {
                        RaisePropertyChanged(nameof(CuttingReferencePosition), () =>
                        {
                            cuttingReferencePosition = value;
                        });
                    });
                }
            }
        }

        private double clampingPosition = 0;
        public double ClampingPosition
        {
            get => clampingPosition;
            set
            {
                if (clampingPosition != value)
                {
                    RaisePropertyChanged(nameof(ClampingPosition), () =>
                    {
                        clampingPosition = value;
                    });
                }
            }
        }

        private double[] upperBendCorrection;
        public double[] UpperBendCorrection
        {
            get => upperBendCorrection;
            set
            {
                // Arrays compare by reference here, so changing one element in place neither
                // passes this check nor raises a notification. Only assigning a new array does.
                if (!Equals(upperBendCorrection, value))
                {
                    RaisePropertyChanged(nameof(ApplyValuesCommand), () =>
                    {
                        RaisePropertyChanged(nameof(UpperBendCorrection), () =>
                        {
                            upperBendCorrection = value;
                        });
                    });
                }
            }
        }

        private double[] lowerBendCorrection;
        public double[] LowerBendCorrection
        {
            get => lowerBendCorrection;
            set
            {
                if (!Equals(lowerBendCorrection, value))
                {
                    RaisePropertyChanged(nameof(ApplyValuesCommand), () =>
                    {
                        RaisePropertyChanged(nameof(LowerBendCorrection), () =>
                        {
                            lowerBendCorrection = value;
                        });
                    });
                }
            }
        }

        private int days = 90;
        public int Days
        {
            get => days;
            set
            {
                if(days != value)
                {
                    RaisePropertyChanged(nameof(ActivateDemoLicenseCommand), () =>
                    {
                        RaisePropertyChanged(nameof(Days), () =>
                        {
                            days = value;
                        });
                    });
                }
            }
        }

        private string licenseText;
        public string LicenseText
        {
            get => licenseText;
            set
            {
                if(!string.Equals(licenseText, value))
                {
                    RaisePropertyChanged(nameof(LicenseText), () =>
                    {
                        licenseText = value;
                    });
                }
            }
        }

        public RelayCommand SwitchOffCommand => new RelayCommand(SwitchOff);

        private void SwitchOff()
        {
            // Clearing SwitchOn on the PLC machine service is the whole switch-off action.
            Seltevik.PLC.PLC.Instance.Service.Machine.SwitchOn = false;
        }


        public RelayCommand ApplyValuesCommand => new RelayCommand(ApplyValues);

        private void ApplyValues()
        {
            try
            {
                // Any exception thrown while setting either table ends in the invalid-value
                // dialog. If the lower table throws, the upper call has already completed and is
                // not undone here.
                MachineConfigService.Instance.ConfigData.UpperBending.SetFromArray(UpperBendCorrection);
                MachineConfigService.Instance.ConfigData.LowerBending.SetFromArray(LowerBendCorrection);
            }
            catch
            {
                var dialogViewModel = new DialogViewModel();
                dialogViewModel.DialogButtonsType = DialogButtonsType.Ok;

                //Titel Ungültiger Wert
                DialogService.ShowDialog("Ungültiger Wert",
                    new InvalidInputDialogView("Korrekturwert", "Wert muss zwischen -5° und 5° liegen."),
                        dialogViewModel, DialogButtonsType.Ok);
            }
        }


        public RelayCommand GripperReferenceCommand => new RelayCommand(GripperReference);

        private void GripperReference()
        {
            // Data is read before the change, so the fields this method does not touch are written
            // back as they were read.
            _setupControl.Read();
            _setupControl.Data.GripperRefPosition = GripperReferencePosition;
            _setupControl.Write();
            // The target position goes out in its own write, and the Do flag follows 200 ms later
            // in a second write, so the flag is set only after the position has been sent. The
            // sleep blocks the calling thread for that time.
            Thread.Sleep(200);
            _setupControl.Data.GripperDoReference = true;
            _setupControl.Write();
        }

        public RelayCommand ClampingReferenceCommand => new RelayCommand(ClampingReference);

        private void ClampingReference()
        {
            _setupControl.Read();
            // The entered distance is converted to an angle and rounded to two decimals before
            // being written: for example, a conversion result of 12.3456 becomes 12.35.
            _setupControl.Data.ClampingRefPosition = Math.Round(ClampingMotor.DistanceToAngle(ClampingReferencePosition, true), 2);
            _setupControl.Write();
            Thread.Sleep(200);
            _setupControl.Data.ClampingDoReference = true;
            _setupControl.Write();
        }

        public RelayCommand TableReferenceCommand => new RelayCommand(TableReference);

        private void TableReference()
        {
            _setupControl.Read();
            // The table, fence and both bending references take no position, so one write with the
            // Do flag is enough.
            _setupControl.Data.TableDoReference = true;
            _setupControl.Write();
        }

        public RelayCommand FenceReferenceCommand => new RelayCommand(FenceReference);

        private void FenceReference()
        {
            _setupControl.Read();
            _setupControl.Data.FenceDoReference = true;
            _setupControl.Write();
        }

        public RelayCommand CuttingReferenceCommand => new RelayCommand(CuttingReference);

        private void CuttingReference()
        {
            _setupControl.Read();
            // Unlike the clamping position, the cutter position is written as entered, only
            // rounded to two decimals.
            _setupControl.Data.CutterRefPosition = Math.Round(CuttingReferencePosition, 2);
            _setupControl.Write();
            Thread.Sleep(200);
            _setupControl.Data.CutterDoReference = true;
            _setupControl.Write();
        }

        public RelayCommand UpperReferenceCommand => new RelayCommand(UpperReference);

        private void UpperReference()
        {
            _setupControl.Read();
            _setupControl.Data.UpperBendingDoInitialReference = true;
            _setupControl.Write();
        }

        public RelayCommand LowerReferenceCommand => new RelayCommand(LowerReference);

        private void LowerReference()
        {
            _setupControl.Read();
            _setupControl.Data.LowerBendingDoInitialReference = true;
            _setupControl.Write();
        }

        public RelayCommand TransportModeCommand => new RelayCommand(TransportMode);

        private void TransportMode()
        {
            PLC.PLC.Instance.Service.Clamping.EnableTransportMode();
        }
        
        public RelayCommand ActivateDemoLicenseCommand => new RelayCommand(ActivateDemoLicense);

        private void ActivateDemoLicense()
        {
            // A Days value of 12805 takes the productive-license path instead of a demo license.
            // CheckLicense then refreshes the text in either case.
            if (Days == 12805)
                ActivateProductiveLicense();
            else
            {

                // The demo length is capped at 90 days: for example, 120 is reduced to 90 before
                // being sent. Values at or below 90, including zero and negative values, are
                // passed on unchanged.
                if (Days > 90)
                    Days = 90;

                PLC.PLC.Instance.Service.Machine.ActivateDemoLicense(Days);
            }

            CheckLicense();
        }

        private PlcObject<MachineSetupControl> _setupControl;

        public RelayCommand ActivateProductiveLicenseCommand => new RelayCommand(ActivateProductiveLicense);

        private void ActivateProductiveLicense()
        {
            // Days is set to -1 before the PLC call, the same marker CheckLicense sets for a valid
            // license.
            Days = -1;
            PLC.PLC.Instance.Service.Machine.ActivateProductiveLicense();
        }
    }
}
