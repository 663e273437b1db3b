/*
 * Binds the application-level settings in the shared machine config: the default material, the
 * local profiles folder, the default sheet length, the software level and a set of machine option
 * flags. Most properties read the config on each get and write to it inside a change notification.
 * The default material is also persisted through SaveMachineConfigData, and the split-table flag
 * is sent to the PLC table service whenever it changes. The constructor restores the selected
 * material from the stored default ID.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Seltevik.App.Core;
using Seltevik.App.Services;
using Seltevik.App.ViewModels.Dialogs;
using Seltevik.App.Views.Dialogs;
using Seltevik.Core.Material;
using Seltevik.Config;
using System.Windows;
using Seltevik.PLC;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Settings
{
    public class MachineSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// This exposes the material service's shared collection directly, so the list shown is the
        /// one that service maintains.
        /// </summary>
        public ObservableCollection<Material> MaterialsCollection => MaterialService.Default.MaterialsCollection;

        private  Material _selectedMaterial;
        public  Material SelectedMaterial
        {
            get => _selectedMaterial;
            set
            {
                // This if has no braces, so the whole null/non-null choice below is its body.
                // Setting the same material again does nothing.
                if (!Equals(_selectedMaterial, value))

                    if (_selectedMaterial == null)
                    {
                        RaisePropertyChanged(nameof(SelectedMaterial), () =>
                        {
                            _selectedMaterial = value;
                        });
                    }
                    else
                    {
                        RaisePropertyChanged(nameof(SelectedMaterial), () =>
                        {
                            _selectedMaterial = value;
                        });
                        // Clearing the selection to null stops here, so the stored default
                        // material ID is kept.
                        if (_selectedMaterial == null) return;
                        // The material ID is stored in its string form, the same form the
                        // constructor passes to GetMaterialById.
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.DefaultMaterial = _selectedMaterial.ID.ToString();
                        Config.MachineConfigService.Instance.SaveMachineConfigData();
                    }
            }
        }

        private string _localProfilesFolderPath;
        public string LocalProfilesFolderPath
        {
            get
            {
                // Each read refreshes the backing field from the config, so the setter's equality
                // test compares against the value the view last read.
                _localProfilesFolderPath = Config.MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath;
                return _localProfilesFolderPath;
            }
            set
            {
                if (!string.Equals(_localProfilesFolderPath, value))
                {
                    RaisePropertyChanged(nameof(LocalProfilesFolderPath), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath = value;
                        Set(ref _localProfilesFolderPath, value);
                    });
                }
            }
        }

        private double _defaultLength;

        public double DefaultLength
        {
            get => MachineConfigService.Instance.ConfigData.AppConfig.DefaultSheetLength;
            set
            {
                if(_defaultLength != value)
                {
                    RaisePropertyChanged(nameof(DefaultLength), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.DefaultSheetLength = value;
                    });
                }
            }
        }

        public SoftwareLevel SoftwareLevel
        {
            // The config holds the level as an int. The getter casts it to the SoftwareLevel enum,
            // and the setter casts it back.
            get => (SoftwareLevel)Config.MachineConfigService.Instance.ConfigData.AppConfig.SoftwareLevel;
            set
            {
                if(SoftwareLevel != value)
                {
                    RaisePropertyChanged(nameof(SoftwareLevel), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.SoftwareLevel = (int)value;
                    });
                }
            }
        }

        public bool IsHsOption
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsHsOption;
            set
            {
                if (IsHsOption != value)
                {
                    RaisePropertyChanged(nameof(IsHsOption), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsHsOption = value;
                    });
                }
            }
        }


        public bool IsSmartReverseBend
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSmartReverseBend;
            set
            {
                if (IsSmartReverseBend != value)
                {
                    RaisePropertyChanged(nameof(IsSmartReverseBend), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSmartReverseBend = value;
                    });
                }
            }
        }


        public bool IsSmartHem
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSmartHem;
            set
            {
                if (IsSmartHem != value)
                {
                    RaisePropertyChanged(nameof(IsSmartHem), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSmartHem = value;
                    });
                }
            }
        }


        public bool IsSplitTable
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSplitTable;
            set
            {
                if (IsSplitTable != value)
                {
                    RaisePropertyChanged(nameof(IsSplitTable), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSplitTable = value;
                        // The value just stored in the config is read back and passed to the PLC,
                        // so the table split follows the setting each time it changes.
                        PLC.PLC.Instance.Service.Table.UpdateTableSplit(MachineConfigService.Instance.ConfigData.AppConfig.IsSplitTable);
                    });
                }
            }
        }


        public bool Is2DScanner
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.Is2DScanner;
            set
            {
                if (Is2DScanner != value)
                {
                    RaisePropertyChanged(nameof(Is2DScanner), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.Is2DScanner = value;
                    });
                }
            }
        }


        public bool IsAutoFence
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsAutoFence;
            set
            {
                if (IsAutoFence != value)
                {
                    RaisePropertyChanged(nameof(IsAutoFence), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsAutoFence = value;
                    });
                }
            }
        }


        public bool IsSecondLightBarrier
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSecondLightBarrier;
            set
            {
                if (IsSecondLightBarrier != value)
                {
                    RaisePropertyChanged(nameof(IsSecondLightBarrier), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsSecondLightBarrier = value;
                    });
                }
            }
        }


        public bool IsFingerSensor
        {
            get => Config.MachineConfigService.Instance.ConfigData.AppConfig.IsFingerSensor;
            set
            {
                if (IsFingerSensor != value)
                {
                    RaisePropertyChanged(nameof(IsFingerSensor), () =>
                    {
                        Config.MachineConfigService.Instance.ConfigData.AppConfig.IsFingerSensor = value;
                    });
                }
            }
        }


        public RelayCommand BrowseLocalFolderCommand => new RelayCommand(BrowseLocalFolder);

        private void BrowseLocalFolder()
        {
            var browserDialog = new BrowserDialogView();
            var browserDialogViewModel = new BrowserDialogViewModel();

            //Select Local Folder
            var result = DialogService.ShowDialog("Select Local Folder", browserDialog, browserDialogViewModel, DialogButtonsType.OkCancel);

            // Only a string result is taken as the chosen path. Any other result leaves the folder
            // unchanged.
            if (result is string path)
                LocalProfilesFolderPath = path;
        }

        public MachineSettingsViewModel()
        {
            // At this point _selectedMaterial is still null, so the setter takes its
            // first-assignment branch and does not save.
            SelectedMaterial = MaterialService.Default.GetMaterialById(Config.MachineConfigService.Instance.ConfigData.AppConfig.DefaultMaterial);
        }
    }
}
