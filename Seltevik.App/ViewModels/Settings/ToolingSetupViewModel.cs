/*
 * Lets the user pick replacement upper and lower tools and previews the result before saving. The
 * constructor loads the setup reference tools, the current tools, their images, names and offsets
 * from MachineConfigService, and fills ToolCollection from the tool list. Changing either
 * selection calls UpdateUpper, which recomputes both sides: a side whose selection differs from
 * its current tool gets a red background, the selected tool's image and name, and offsets taken as
 * differences from the setup tool. The save button shows while either side differs. SaveTooling
 * asks for confirmation, writes the changed part numbers to the settings, saves the config and
 * restarts the application.
 */
using GalaSoft.MvvmLight.Command;
using System.Resources;
using System.Windows.Media;
using Seltevik.Config;
using Seltevik.Config.DataItems;
using Seltevik.Config.Tools;
using Seltevik.App.Core;
using Seltevik.App.Services;
using Seltevik.App.Views.Dialogs;
using System.Collections.ObjectModel;
using System.Windows;
using Seltevik.App.Properties;

namespace Seltevik.App.ViewModels.Settings;

public class ToolingSetupViewModel : BaseViewModel
{
    /// <summary>
    /// Setup reference tool names from UpperToolNameRef and LowerToolNameRef. UpdateUpper looks
    /// them up in ToolList to compute preview offsets.
    /// </summary>
    private string setupToolingUpper;
    private string setupToolingLower;
    private ImageSource setupToolImageLower;
    private ImageSource setupToolImageUpper;
    /// <summary>
    /// Current tool identifiers from the config. UpdateUpper compares them with the selected tools'
    /// part numbers to decide whether a change is pending.
    /// </summary>
    private string toolingUpper;
    private string toolingLower;
    private string toolingUpperName;
    private string toolingLowerName;
    private ImageSource toolImageLower;
    private ImageSource toolImageUpper;
    /// <summary>
    /// Shown offsets: the configured values when no change is pending, otherwise the setup tool's
    /// offset minus the selected tool's.
    /// </summary>
    private double xOffsetUpper;
    private double yOffsetUpper;
    private double xOffsetLower;
    private double yOffsetLower;
    /// <summary>
    /// Red marks a side with a pending change; white marks a side with none.
    /// </summary>
    private Brush backgroundUpper;
    private Brush backgroundLower;
    private Visibility saveButtonVisible;

    /// <summary>
    /// The setters in this class share one pattern: return on an equal value, store it, then raise
    /// a notification that carries the old and new values.
    /// </summary>
    public string SetupToolingUpper
    {
        get => setupToolingUpper;
        set
        {
            if (string.Equals(setupToolingUpper, value)) return;
            var oldValue = this.SetupToolingUpper;
            setupToolingUpper = value;
            var newValue = this.SetupToolingUpper;

            RaisePropertyChanged(nameof(SetupToolingUpper), oldValue, newValue);
        }
    }
    public string SetupToolingLower
    {
        get => setupToolingLower;
        set
        {
            if (string.Equals(setupToolingLower, value)) return;
            var oldValue = this.SetupToolingLower;
            setupToolingLower = value;
            var newValue = this.SetupToolingLower;

            RaisePropertyChanged(nameof(SetupToolingLower), oldValue, newValue);
        }
    }
    public ImageSource SetupToolImageLower 
    {
        get => setupToolImageLower;
        set
        {
            if(Equals(setupToolImageLower, value)) return;
            var oldValue = this.SetupToolImageLower;
            setupToolImageLower = value;
            var newValue = this.SetupToolImageLower;
            RaisePropertyChanged(nameof(SetupToolImageLower), oldValue, newValue);
        }
    }
    public ImageSource SetupToolImageUpper
    {
        get => setupToolImageUpper;
        set
        {
            if(Equals(setupToolImageUpper, value)) return;
            var oldValue = this.SetupToolImageUpper;
            setupToolImageUpper = value;
            var newValue = this.SetupToolImageUpper;
            RaisePropertyChanged(nameof(SetupToolImageUpper), oldValue, newValue);
        }
    }
    public string ToolingUpper
    {
        get => toolingUpper;
        set
        {
            if (string.Equals(toolingUpper, value)) return;
            var oldValue = this.ToolingUpper;
            toolingUpper = value;
            var newValue = this.ToolingUpper;

            RaisePropertyChanged(nameof(ToolingUpper), oldValue, newValue);

            // Raising a change for SaveToolingCommand makes bindings read it again. Each read
            // builds a new RelayCommand, so the old and new arguments are two separate instances.
            RaisePropertyChanged(nameof(SaveToolingCommand), SaveToolingCommand, SaveToolingCommand);
        }
    }
    public string ToolingLower
    {
        get => toolingLower;
        set
        {
            if (string.Equals(toolingLower, value)) return;
            var oldValue = this.ToolingLower;
            toolingLower = value;
            var newValue = this.ToolingLower;

            RaisePropertyChanged(nameof(ToolingLower), oldValue, newValue);

            RaisePropertyChanged(nameof(SaveToolingCommand), SaveToolingCommand, SaveToolingCommand);
        }
    }
    public string ToolingUpperName
    {
        get => toolingUpperName;
        set
        {
            if (string.Equals(toolingUpperName, value)) return;
            var oldValue = this.ToolingUpperName;
            toolingUpperName = value;
            var newValue = this.ToolingUpperName;

            RaisePropertyChanged(nameof(ToolingUpperName), oldValue, newValue);
        }
    }
    public string ToolingLowerName
    {
        get => toolingLowerName;
        set
        {
            if (string.Equals(toolingLowerName, value)) return;
            var oldValue = this.ToolingLowerName;
            toolingLowerName = value;
            var newValue = this.ToolingLowerName;

            RaisePropertyChanged(nameof(ToolingLowerName), oldValue, newValue);
        }
    }
    public ImageSource ToolImageLower 
    {
        get => toolImageLower;
        set
        {
            if(Equals(toolImageLower, value)) return;
            var oldValue = this.ToolImageLower;
            toolImageLower = value;
            var newValue = this.ToolImageLower;
            RaisePropertyChanged(nameof(ToolImageLower), oldValue, newValue);
        }
    }
    public ImageSource ToolImageUpper
    {
        get => toolImageUpper;
        set
        {
            if(Equals(toolImageUpper, value)) return;
            var oldValue = this.ToolImageUpper;
            toolImageUpper = value;
            var newValue = this.ToolImageUpper;
            RaisePropertyChanged(nameof(ToolImageUpper), oldValue, newValue);
        }
    }
    public double XOffsetUpper
    {
        get => xOffsetUpper;
        set
        {
            if(xOffsetUpper == value) return;
            var oldValue = this.XOffsetUpper;
            xOffsetUpper = value;
            var newValue = this.XOffsetUpper;
            RaisePropertyChanged(nameof(XOffsetUpper), oldValue, newValue);
        }
    }
    public double YOffsetUpper
    {
        get => yOffsetUpper;
        set
        {
            if(yOffsetUpper == value) return;
            var oldValue = this.YOffsetUpper;
            yOffsetUpper = value;
            var newValue = this.YOffsetUpper;
            RaisePropertyChanged(nameof(YOffsetUpper), oldValue, newValue);
        }
    }
    public double XOffsetLower
    {
        get => xOffsetLower;
        set
        {
            if(xOffsetLower == value) return;
            var oldValue = this.XOffsetLower;
            xOffsetLower = value;
            var newValue = this.XOffsetLower;
            RaisePropertyChanged(nameof(XOffsetLower), oldValue, newValue);
        }
    }
    public double YOffsetLower
    {
        get => yOffsetLower;
        set
        {
            if(yOffsetLower == value) return;
            var oldValue = this.YOffsetLower;
            yOffsetLower = value;
            var newValue = this.YOffsetLower;
            RaisePropertyChanged(nameof(YOffsetLower), oldValue, newValue);
        }
    }

    /// <summary>
    /// Get-only; the constructor fills it once with every entry of ToolList.Values.
    /// </summary>
    public ObservableCollection<ToolDescription> ToolCollection { get; }

    public Brush BackgroundUpper 
    {
        get => backgroundUpper;
        set
        {
            if(Equals(backgroundUpper, value)) return;
            var oldValue = this.BackgroundUpper;
            backgroundUpper = value;
            var newValue = this.BackgroundUpper;
            RaisePropertyChanged(nameof(BackgroundUpper), oldValue, newValue);
        }
    }
    public Brush BackgroundLower 
    {
        get => backgroundLower;
        set
        {
            if(Equals(backgroundLower, value)) return;
            var oldValue = this.BackgroundLower;
            backgroundLower = value;
            var newValue = this.BackgroundLower;
            RaisePropertyChanged(nameof(BackgroundLower), oldValue, newValue);
        }
    }

    /// <summary>
    /// Set only by UpdateUpper, from whether either side has a pending change.
    /// </summary>
    public Visibility SaveButtonVisible 
    {
        get => saveButtonVisible;
        set
        {
            if(saveButtonVisible == value) return;
            var oldValue = this.SaveButtonVisible;
            saveButtonVisible = value;
            var newValue = this.SaveButtonVisible;
            RaisePropertyChanged(nameof(SaveButtonVisible), oldValue, newValue);
        }
    }


    public RelayCommand SaveToolingCommand => new RelayCommand(SaveTooling);

    /// <summary>
    /// Read through from AccessService on each get.
    /// </summary>
    public Visibility AdminVisible => AccessService.Default.AdminVisible;

    /// <summary>
    /// Saves the pending tool selection only after the user confirms in a Yes/No dialog.
    /// </summary>
    private void SaveTooling()
    {
        var view = new ToolChangeDialogView();
        object tmp = DialogService.ShowDialog(App.GetLocString("lbl_SaveToolingData"), view, null, DialogButtonsType.YesNo);

        // Any dialog result other than a boolean true, including null, counts as No, and nothing
        // is saved.
        var diaResult = tmp is bool b && b;
        if (diaResult)
        {
            // A part number is written only when a selection exists and differs from the current
            // tool. The cast throws InvalidCastException if the settings entry holds another type.
            if (SelectedToolUpper != null && ToolingUpper != SelectedToolUpper.Data.PartNumber)
                ((StringSettingsValue)MachineConfigService.Instance.ConfigData.General.Settings["UpperCurrentTool"]).Value =
                    SelectedToolUpper.Data.PartNumber;
            if (SelectedToolLower != null && ToolingLower != SelectedToolLower.Data.PartNumber)
                ((StringSettingsValue)MachineConfigService.Instance.ConfigData.General.Settings["LowerCurrentTool"]).Value =
                    SelectedToolLower.Data.PartNumber;

            // The changed flag is set before saving, and the restart is called only after the save
            // call.
            MachineConfigService.Instance.ConfigData.ConfigChanged = true;
            MachineConfigService.Instance.SaveMachineConfigData();
            App.RestartApp();
        }
    }

    /// <summary>
    /// Selected replacement tools; null means no selection, which UpdateUpper treats the same as
    /// "no change".
    /// </summary>
    private ToolDescription _toolDescriptionUpper;
    public ToolDescription SelectedToolUpper
    {
        get => _toolDescriptionUpper;
        set
        {
            if (Equals(_toolDescriptionUpper, value)) return;
            var oldValue = this.SelectedToolUpper;
            _toolDescriptionUpper = value;
            var newValue = this.SelectedToolUpper;

            RaisePropertyChanged(nameof(SelectedToolUpper), oldValue, newValue);
            RaisePropertyChanged(nameof(SaveToolingCommand), SaveToolingCommand, SaveToolingCommand);
            // UpdateUpper recomputes both sides, not only the upper one.
            UpdateUpper();
        }
    }

    private ToolDescription _toolDescriptionLower;
    public ToolDescription SelectedToolLower
    {
        get => _toolDescriptionLower;
        set
        {
            if (Equals(_toolDescriptionLower, value)) return;
            var oldValue = this.SelectedToolLower;
            _toolDescriptionLower = value;
            var newValue = this.SelectedToolLower;

            RaisePropertyChanged(nameof(SelectedToolLower), oldValue, newValue);
            RaisePropertyChanged(nameof(SaveToolingCommand), SaveToolingCommand, SaveToolingCommand);
            // This also calls UpdateUpper, which refreshes the lower side together with the upper
            // side.
            UpdateUpper();
        }
    }

    /// <summary>
    /// Order matters here: the bitmap lookups below use the names assigned first.
    /// </summary>
    public ToolingSetupViewModel()
    {
        SetupToolingUpper = MachineConfigService.Instance.UpperToolNameRef;
        SetupToolingLower = MachineConfigService.Instance.LowerToolNameRef;
        ToolingUpper = MachineConfigService.Instance.UpperToolName;
        ToolingLower = MachineConfigService.Instance.LowerToolName;
        // The images are looked up by the setup and current names just assigned, so these lines
        // must follow them.
        SetupToolImageLower = MachineConfigService.Instance.GetLowerToolBitmap(SetupToolingLower);
        SetupToolImageUpper = MachineConfigService.Instance.GetUpperToolBitmap(SetupToolingUpper);
        ToolImageLower = MachineConfigService.Instance.GetLowerToolBitmap(ToolingLower);
        ToolImageUpper = MachineConfigService.Instance.GetUpperToolBitmap(ToolingUpper);
        ToolingLowerName = MachineConfigService.Instance.LowerTool.Data.Name;
        ToolingUpperName = MachineConfigService.Instance.UpperTool.Data.Name;
        XOffsetUpper = MachineConfigService.Instance.UpperToolOffsetX;
        YOffsetUpper = MachineConfigService.Instance.UpperToolOffsetY;
        XOffsetLower = MachineConfigService.Instance.LowerToolOffsetX;
        YOffsetLower = MachineConfigService.Instance.LowerToolOffsetY;


        ToolCollection = new();
        foreach (var t in MachineConfigService.Instance.ToolList.Values)
        {
            ToolCollection.Add(t);
        }

        // Both selections are still null, so UpdateUpper takes both else branches. This gives
        // white backgrounds, the configured images, names and offsets, and a hidden save button.
        UpdateUpper();
    }

    /// <summary>
    /// Rebuilds the preview for both sides from the current selections and sets the save button's
    /// visibility. Each side is handled on its own.
    /// </summary>
    private void UpdateUpper()
    {
        var updateUpper = false;
        // A null selection and a selection whose part number equals the current tool both fall to
        // the else branch.
        if (SelectedToolUpper != null && ToolingUpper != SelectedToolUpper.Data.PartNumber)
        {
            // Each call creates a new brush, and brushes compare by reference, so the setter sees
            // a different instance and notifies even when the colour is unchanged.
            BackgroundUpper = new SolidColorBrush(Colors.Red);
            ToolImageUpper = MachineConfigService.Instance.GetUpperToolBitmap(SelectedToolUpper.Data.PartNumber);
            ToolingUpperName = SelectedToolUpper.Data.Name;

            // The offsets are differences from the setup tool. For example, a setup XOffsetUpper
            // of 12.5 and a selected XOffsetUpper of 10.0 give 2.5.
            XOffsetUpper = MachineConfigService.Instance.ToolList[SetupToolingUpper].Data.XOffsetUpper - SelectedToolUpper.Data.XOffsetUpper;
            YOffsetUpper = MachineConfigService.Instance.ToolList[SetupToolingUpper].Data.YOffsetUpper - SelectedToolUpper.Data.YOffsetUpper;

            updateUpper = true;
        }
        else
        {
            BackgroundUpper = new SolidColorBrush(Colors.White);
            ToolImageUpper = MachineConfigService.Instance.GetUpperToolBitmap(ToolingUpper);
            ToolingUpperName = MachineConfigService.Instance.UpperTool.Data.Name;   
            // ToolingUpper is reset to the configured name, so later comparisons use the stored
            // tool.
            ToolingUpper = MachineConfigService.Instance.UpperToolName;

            XOffsetUpper = MachineConfigService.Instance.UpperToolOffsetX;
            YOffsetUpper = MachineConfigService.Instance.UpperToolOffsetY;

        }

        var updateLower = false;
        // The lower side mirrors the upper, using the setup lower tool's lower offsets.
        if (SelectedToolLower != null && ToolingLower != SelectedToolLower.Data.PartNumber)
        {
            BackgroundLower = new SolidColorBrush(Colors.Red);
            ToolImageLower = MachineConfigService.Instance.GetLowerToolBitmap(SelectedToolLower.Data.PartNumber);
            ToolingLowerName = SelectedToolLower.Data.Name;
            XOffsetLower = MachineConfigService.Instance.ToolList[SetupToolingLower].Data.XOffsetLower - SelectedToolLower.Data.XOffsetLower;
            YOffsetLower = MachineConfigService.Instance.ToolList[SetupToolingLower].Data.YOffsetLower - SelectedToolLower.Data.YOffsetLower;

            updateLower = true;

        }
        else
        {
            BackgroundLower = new SolidColorBrush(Colors.White);
            ToolImageLower = MachineConfigService.Instance.GetLowerToolBitmap(ToolingLower);
            ToolingLowerName = MachineConfigService.Instance.LowerTool.Data.Name;
            ToolingLower = MachineConfigService.Instance.LowerToolName;
            XOffsetLower = MachineConfigService.Instance.LowerToolOffsetX;
            YOffsetLower = MachineConfigService.Instance.LowerToolOffsetY;

        }

        // Visible if either side changed. Hidden, unlike Collapsed, keeps the button's layout
        // space while it is invisible.
        SaveButtonVisible = updateLower || updateUpper ? Visibility.Visible : Visibility.Hidden;
    }
}
