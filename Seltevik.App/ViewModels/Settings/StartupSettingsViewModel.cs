/*
 * Settings view model that binds startup and default-unit options straight to the machine config's
 * AppConfig and shows a flag for the stored language. Most bool properties hold no state of their
 * own: they read AppConfig on each get and write to it on set. StartBorderlessMaximized and
 * IgnoreHighDpi also keep a backing field that is refreshed from the config on every read. Each
 * pair of opposing options, such as IsInch and IsMM, reads and writes one stored value, so setting
 * one changes what the other reads. SelectLanguage opens a modal dialog, then calls SetImage and
 * asks the main window to update its language, so both see the newly stored language code.
 */
using Seltevik.Core.Data;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media;
using Seltevik.App.Core;
using Seltevik.Config;
using Seltevik.App.ViewModels.Dialogs;
using System.Windows;
using Seltevik.App.Properties;
using Seltevik.App.Services;
using Seltevik.App.Views.Dialogs;

namespace Seltevik.App.ViewModels.Settings;

public class StartupSettingsViewModel : BaseViewModel
{
    private ImageSource languageImage;
    /// <summary>
    /// Flag picture for the stored language code. SetImage assigns it, and Set raises the change so
    /// the bound image updates.
    /// </summary>
    public ImageSource LanguageImage
    {
        get => languageImage;
        set => Set(ref languageImage, value);
    }
    private bool _startBorderlessMaximized;
    public bool StartBorderlessMaximized
    {
        get
        {
            // Each read copies the config value into the field, so the field holds the last value
            // read here or written by the setter, and the early return below compares against
            // that.
            _startBorderlessMaximized = MachineConfigService.Instance.ConfigData.AppConfig.StartBorderlessMaximized;

            return _startBorderlessMaximized;
        }

        set
        {
            if (_startBorderlessMaximized == value)
            {
                return;
            }

            // oldValue is read before the config write, so it is the value still stored in the
            // config.
            var oldValue = this.StartBorderlessMaximized;
            // The config is written before newValue is read, so the getter returns the new value
            // and also refreshes the field.
            MachineConfigService.Instance.ConfigData.AppConfig.StartBorderlessMaximized = value;
            // Set stores the field and raises its own notification; the call after it raises
            // another one that carries the old and new values.
            this.Set(ref _startBorderlessMaximized, value);
            var newValue = this.StartBorderlessMaximized;
            RaisePropertyChanged(nameof(StartBorderlessMaximized), oldValue, newValue);
        }
    }

    private bool _ignoreHighDpi;
    public bool IgnoreHighDpi
    {
        get
        {
            // Same refresh-on-read pattern as StartBorderlessMaximized.
            _ignoreHighDpi = MachineConfigService.Instance.ConfigData.AppConfig.IgnoreHighDpi;

            return _ignoreHighDpi;
        }
        set
        {
            if (_ignoreHighDpi == value)
            {
                return;
            }

            var oldValue = this.IgnoreHighDpi;
            MachineConfigService.Instance.ConfigData.AppConfig.IgnoreHighDpi = value;
            this.Set(ref _ignoreHighDpi, value);
            var newValue = this.IgnoreHighDpi;
            RaisePropertyChanged(nameof(IgnoreHighDpi), oldValue, newValue);
        }
    }
    /// <summary>
    /// There is no backing field: the getter reads the config, so the equality check compares
    /// against the stored flag itself.
    /// </summary>
    public bool IsInch
    {
        get => MachineConfigService.Instance.ConfigData.AppConfig.IsInch;
        set
        {
            if (IsInch == value) return;
            var oldValue = this.IsInch;
            MachineConfigService.Instance.ConfigData.AppConfig.IsInch = value;
            var newValue = this.IsInch;
            RaisePropertyChanged(nameof(IsInch), oldValue, newValue);
        }
    }
    /// <summary>
    /// IsMM is the negation of the same stored flag as IsInch. Setting IsMM to true stores IsInch
    /// as false, after which IsInch reads false without being set.
    /// </summary>
    public bool IsMM
    {
        get => !MachineConfigService.Instance.ConfigData.AppConfig.IsInch;
        set
        {
            if (IsMM == value) return;
            var oldValue = this.IsMM;
            MachineConfigService.Instance.ConfigData.AppConfig.IsInch = !value;
            var newValue = this.IsMM;
            RaisePropertyChanged(nameof(IsMM), oldValue, newValue);
        }
    }
    /// <summary>
    /// Setting true stores Outer and setting false stores Inner, so this property and IsID_Settings
    /// work as a two-way switch. If the stored value is some other DimReference, both read false.
    /// </summary>
    public bool IsOD_Settings
    {
        get => MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning == DimReference.Outer;
        set
        {
            if (IsOD_Settings == value) return;
            var oldValue = this.IsOD_Settings;
            if (value) MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning = DimReference.Outer;
            else MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning = DimReference.Inner;
            var newValue = this.IsOD_Settings;
            RaisePropertyChanged(nameof(IsOD_Settings), oldValue, newValue);
        }
    }

    /// <summary>
    /// Mirror of IsOD_Settings: setting false stores Outer.
    /// </summary>
    public bool IsID_Settings
    {
        get => MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning == DimReference.Inner;
        set
        {
            if (IsID_Settings == value) return;
            var oldValue = this.IsID_Settings;
            if (value) MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning = DimReference.Inner;
            else MachineConfigService.Instance.ConfigData.AppConfig.DefaultDimensioning = DimReference.Outer;
            var newValue = this.IsID_Settings;
            RaisePropertyChanged(nameof(IsID_Settings), oldValue, newValue);
        }
    }
    /// <summary>
    /// Setting false stores InsideAngle, so IsInsideAngle then reads true.
    /// </summary>
    public bool IsBendingAngle
    {
        get => MachineConfigService.Instance.ConfigData.AppConfig.DefaultAngleType == AngleType.BendingAngle;
        set
        {
            if (IsBendingAngle == value) return;
            var oldValue = this.IsBendingAngle;
            if (value) MachineConfigService.Instance.ConfigData.AppConfig.DefaultAngleType = AngleType.BendingAngle;
            else MachineConfigService.Instance.ConfigData.AppConfig.DefaultAngleType = AngleType.InsideAngle;
            var newValue = this.IsBendingAngle;
            RaisePropertyChanged(nameof(IsBendingAngle), oldValue, newValue);
        }
    }
    public bool IsInsideAngle
    {
        get => MachineConfigService.Instance.ConfigData.AppConfig.DefaultAngleType == AngleType.InsideAngle;
        set
        {
            if (IsInsideAngle == value) return;
            var oldValue = this.IsInsideAngle;
            if (value) MachineConfigService.Instance.ConfigData.AppConfig.DefaultAngleType = AngleType.InsideAngle;
            else MachineConfigService.Instance.ConfigData.AppConfig.DefaultAngleType = AngleType.BendingAngle;
            var newValue = this.IsInsideAngle;
            RaisePropertyChanged(nameof(IsInsideAngle), oldValue, newValue);
        }
    }
    /// <summary>
    /// Plain flag passed straight through to AppConfig.IsFractional.
    /// </summary>
    public bool IsFractional
    {
        get => MachineConfigService.Instance.ConfigData.AppConfig.IsFractional;
        set
        {
            if (IsFractional == value) return;
            var oldValue = this.IsFractional;
            MachineConfigService.Instance.ConfigData.AppConfig.IsFractional = value;
            var newValue = this.IsFractional;
            RaisePropertyChanged(nameof(IsFractional), oldValue, newValue);
        }
    }

    /// <summary>
    /// A new RelayCommand is built on every read of this property.
    /// </summary>
    public RelayCommand SelectLanguageCommand
    {
        get => new RelayCommand(SelectLanguage);
        
    }

    /// <summary>
    /// ShowDialog is modal, so SetImage and the main-window refresh run only after the dialog
    /// closes, and they pick up whatever language code it stored.
    /// </summary>
    private void SelectLanguage()
    {
        var window = DialogService.CreateDialog("Spracheinstellungen", new SelectLanguageDialogView(), new SelectLanguageDialogViewModel(), DialogButtonsType.Cancel);
        window.ShowDialog();
        SetImage();
        // The language refresh is skipped when the main window is not a MainWindow instance.
        if(Application.Current.MainWindow is MainWindow window1) window1.UpdateLanguage();
    }

    /// <summary>
    /// The flag is set at construction so it shows before any language dialog is opened.
    /// </summary>
    public StartupSettingsViewModel()
    {
        SetImage();

    }

    /// <summary>
    /// Maps the stored code to a flag resource by exact, case-sensitive comparison. Some file names
    /// differ from the code: en gives us.png, da gives dk.png, cs gives cz.png and nl gives ne.png.
    /// Any unmatched code, such as "EN" or null, falls to the final else and gives de.png.
    /// </summary>
    private void SetImage()
    {
        if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "en") LanguageImage = App.ImageFromResource("us.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "hu") LanguageImage = App.ImageFromResource("hu.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "pt") LanguageImage = App.ImageFromResource("pt.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "it") LanguageImage = App.ImageFromResource("it.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "nl") LanguageImage = App.ImageFromResource("ne.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "fr") LanguageImage = App.ImageFromResource("fr.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "es") LanguageImage = App.ImageFromResource("es.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "da") LanguageImage = App.ImageFromResource("dk.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "se") LanguageImage = App.ImageFromResource("se.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "hr") LanguageImage = App.ImageFromResource("hr.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "ru") LanguageImage = App.ImageFromResource("ru.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "cs") LanguageImage = App.ImageFromResource("cz.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "pl") LanguageImage = App.ImageFromResource("pl.png");
        else if(MachineConfigService.Instance.ConfigData.AppConfig.LanguageCode == "th") LanguageImage = App.ImageFromResource("th.png");
        else LanguageImage = App.ImageFromResource("de.png");
    }
}
