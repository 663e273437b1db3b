/*
 * Edits a machine's serial number, customer and variant, held in the shared machine config, and
 * shows them next to the values last read from the PLC. The constructor fills the variant choices
 * from enum names and takes a snapshot of the PLC's config. Each Plc...Visible property compares
 * one snapshot value with the edited value and shows the PLC value only while the two differ.
 * WriteToPlc sends customer and serial to the PLC and then reads them back, which refreshes the
 * snapshot and its visibility flags.
 */
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.PLC;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Seltevik.App.ViewModels.Settings
{
    internal class MachineConfigViewModel : BaseViewModel
    {
        public MachineConfigViewModel()
        {
            // The choices are the enum member names as strings, the same form in which
            // SelectedMachineVariant stores the variant in the config.
            foreach (var machineVariant in Enum.GetNames(typeof(Config.Config.MachineVariant)))
            {
                MachineVariantCollection.Add(machineVariant);
            }

            // The PLC snapshot is taken once here. Only serial and customer are refreshed later,
            // by WriteToPlc.
            PlcSerialNumber = PLC.PLC.Instance.Service.Machine.MachineConfig.Serial;
            PlcCustomer = PLC.PLC.Instance.Service.Machine.MachineConfig.Customer;
            PlcMachineVariant = PLC.PLC.Instance.Service.Machine.MachineConfig.Variant;
        }

        public string SerialNumber 
        { 
            get => Config.MachineConfigService.Instance.ConfigData.General.SerialNumber; 
            set 
            {
                if (!string.Equals(SerialNumber, value))
                { 
                    // The nested calls raise change notifications for the difference flag and for
                    // WriteToPlcCommand, as well as for SerialNumber, so the comparison with the
                    // PLC value is re-evaluated after an edit. The config store itself happens in
                    // the innermost action.
                    RaisePropertyChanged(nameof(PlcSericlNumberVisible), () =>
                    {
                        RaisePropertyChanged(nameof(WriteToPlcCommand), () =>
                        {
                            RaisePropertyChanged(nameof(SerialNumber), () =>
                            {
                                Config.MachineConfigService.Instance.ConfigData.General.SerialNumber = value;
                            });
                        });
                    });
                }
            } 
        }
        public string Customer 
        { 
            get => Config.MachineConfigService.Instance.ConfigData.General.Customer; 
            set 
            {
                if (!string.Equals(Customer, value))
                {
                    RaisePropertyChanged(nameof(PlcCustomerVisible), () =>
                    {
                        RaisePropertyChanged(nameof(WriteToPlcCommand), () =>
                        {
                            RaisePropertyChanged(nameof(Customer), () =>
                            {
                                Config.MachineConfigService.Instance.ConfigData.General.Customer = value;
                            });
                        });
                    });
                }
            } 
        }
        public string SelectedMachineVariant 
        { 
            get => Config.MachineConfigService.Instance.ConfigData.General.MachineVariant; 
            set 
            {
                // The variant raises no command notification, and WriteToPlc sends only customer
                // and serial.
                if (!string.Equals(SelectedMachineVariant, value))
                {
                    RaisePropertyChanged(nameof(PlcMachineVariantVisible), () =>
                    {
                        RaisePropertyChanged(nameof(SelectedMachineVariant), () =>
                        {
                            Config.MachineConfigService.Instance.ConfigData.General.MachineVariant = value;
                        });
                    });
                }
            } 
        }
        public double MachineWidth
        {
            get => Config.MachineConfigService.Instance.ConfigData.General.MachineWidth;
            set
            {
                if (MachineWidth != value)
                {
                    RaisePropertyChanged(nameof(MachineWidth), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.General.MachineWidth = value;
                    });
                }
            }
        }

        private ObservableCollection<string> machineVariantCollection = new ObservableCollection<string>();
        public ObservableCollection<string> MachineVariantCollection
        {
            get => machineVariantCollection;
            set
            {
                if (!Equals(machineVariantCollection, value))
                    RaisePropertyChanged(nameof(MachineVariantCollection), () =>
                    {
                        machineVariantCollection = value;
                    });
            }
        }

        private string plcSerialNumber;
        public string PlcSerialNumber 
        { 
            get => plcSerialNumber; 
            set 
            {
                if (!string.Equals(plcSerialNumber, value))
                {
                    RaisePropertyChanged(nameof(PlcSericlNumberVisible), () =>
                    {
                        RaisePropertyChanged(nameof(PlcSerialNumber), () =>
                        {
                            plcSerialNumber = value;
                        });
                    });
                }
            } 
        }

        private string plcCustomer;
        public string PlcCustomer 
        {
            get => plcCustomer; 
            set 
            {
                if (!string.Equals(plcCustomer, value))
                {
                    RaisePropertyChanged(nameof(PlcCustomerVisible), () =>
                    {
                        RaisePropertyChanged(nameof(PlcCustomer), () =>
                        {
                            plcCustomer = value;
                        });
                    });
                }
            } 
        }                

        /// <summary>
        /// This property is getter-only, so the variant snapshot is fixed at construction and
        /// WriteToPlc does not update it.
        /// </summary>
        public string PlcMachineVariant { get; }

        public Visibility PlcSericlNumberVisible 
        { 
            // The result is Collapsed when the PLC and local values match: for example, a PLC
            // value of "S-100" and a local value of "S-100". Editing the local value to "S-101"
            // makes the PLC value visible until it is written. The comparison is ordinal string
            // equality, so null on both sides also counts as a match.
            get => PlcSerialNumber == SerialNumber ? Visibility.Collapsed : Visibility.Visible;          
        }   
        
        public Visibility PlcCustomerVisible
        {
            get => PlcCustomer == Customer ? Visibility.Collapsed : Visibility.Visible;
        }   
        
        public Visibility PlcMachineVariantVisible
        {
            get => PlcMachineVariant == SelectedMachineVariant ? Visibility.Collapsed : Visibility.Visible;
        }     
        
        /// <summary>
        /// A new RelayCommand is built on every read, so raising a change for this property makes
        /// bindings pick up a fresh instance.
        /// </summary>
        public RelayCommand WriteToPlcCommand => new RelayCommand(WriteToPlc);

        private void WriteToPlc()
        {
            // Only customer and serial go to the PLC. Setting the snapshot properties from the PLC
            // afterwards raises their visibility notifications, so each PLC value collapses once
            // it matches the local one.
            PLC.PLC.Instance.Service.Machine.WriteMachineConfig(Customer, SerialNumber);
            PlcSerialNumber = PLC.PLC.Instance.Service.Machine.MachineConfig.Serial;
            PlcCustomer = PLC.PLC.Instance.Service.Machine.MachineConfig.Customer;
        }
    }
}
