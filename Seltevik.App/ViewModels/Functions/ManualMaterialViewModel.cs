/*
 * Binds the material selection and sheet sizes for manual bending. Choosing a material writes its
 * thickness and material data to ExecuteProfileService, sets the manual minimum clamping position
 * from the clamp force, and broadcasts MaterialChangedMessage. Changes to length are written out
 * in mm, while width is only shown. A BendLimitChangedMessage sets or clears the bend warning
 * text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.Services;
using Seltevik.Config;
using Seltevik.Core.Material;
using Seltevik.PLC;
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using GalaSoft.MvvmLight.Messaging;
using JetBrains.Annotations;
using Serilog;
using PLCProperties = Seltevik.PLC.Properties;

namespace Seltevik.App.ViewModels.Functions;

public class ManualMaterialViewModel : BaseViewModel
{
    /// <summary>
    ///     A collection of all materials.
    /// </summary>
    public ObservableCollection<Material> MaterialsCollection => MaterialService.Default.MaterialsCollection;

    /// <summary>
    ///     Get or set the violation of the bending limit.
    /// </summary>
    public string BendLimitInfo
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            var oldValue = BendLimitInfo;
            field = value;
            RaisePropertyChanged(nameof(BendLimitInfo), oldValue, BendLimitInfo);
        }
    }

    /// <summary>
    ///     Get the thickness of the selected material.
    /// </summary>
    public string Thickness
    {
        get
        {
            // Falls back to 0.7 when nothing is selected. The mm text is rounded to two decimals,
            // while the inch text is not rounded.
            var thickness = SelectedMaterial != null ? SelectedMaterial.Thickness: 0.7;

            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                return $"{App.ToInch(thickness)} inch";
            }
            else
                return $"{Math.Round(thickness, 2)} mm";
        }
    }

    /// <summary>
    ///     Property database to <see cref="Material" />. The currently selected 
    ///		<see cref="Material" /> from <see cref="ObservableCollection{Material}" />.
    /// </summary>
    public Material? SelectedMaterial
    {
        get => material;
        set
        {
            if (Equals(material, value))
                return;
            var oldValue = SelectedMaterial;
            // Thickness is read from the old material before it is replaced, so the notification
            // has the correct old value.
            var oldThicknes = Thickness;
            material = value;
            RaisePropertyChanged(nameof(Thickness), oldThicknes, Thickness);
            RaisePropertyChanged(nameof(SelectedMaterial), oldValue, SelectedMaterial);
            // A null selection still raises both notifications but skips the service, clamping and
            // message updates.
            if (material == null) return;

            ExecuteProfileService.Default.WriteSheetThickness(material.Thickness);
            // Length is kept in display units, so it is converted to mm. In the constructor this
            // runs before Length is set, so 0 is passed at first and the Length setter resends the
            // real value.
            ExecuteProfileService.Default.UpdateMaterialData(material, MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToMM(Length) : Length);
            PLC.PLC.Instance.Service.Clamping.SetManualMinPosition(material.MaterialBendInfo.ClampForce);
            Messenger.Default.Send(new MaterialChangedMessage(material));
        }
    }

    /// <summary>
    ///     Get or set the sheet length.
    /// </summary>
    public double Length
    {
        get => length;
        // Every change writes both the sheet length and the material data. SelectedMaterial may be
        // null here.
        set
        {
            if (length == value)
                return;
            var oldValue = Length;
            length = value;
            RaisePropertyChanged(nameof(Length), oldValue, Length);

            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                ExecuteProfileService.Default.WriteSheetLength(App.ToMM(length));
                ExecuteProfileService.Default.UpdateMaterialData(SelectedMaterial, App.ToMM(length));
            }
            else
            {
                ExecuteProfileService.Default.WriteSheetLength(length);
                ExecuteProfileService.Default.UpdateMaterialData(SelectedMaterial, length);
            }
        }
    }

    /// <summary>
    ///     Get or set the sheet width.
    /// </summary>
    public double Width
    {
        get;
        set
        {
            // Width is only shown and is not passed to any service.
            if (field == value)
                return;
            var oldValue = Width;
            field = value;
            RaisePropertyChanged(nameof(Width), oldValue, Width);
        }
    }

    private Material material;
    private double length;

    public ManualMaterialViewModel()
    {
        // The material is selected before Length is set, which matters for the write described on
        // SelectedMaterial.
        SelectedMaterial = MaterialService.Default.GetMaterialById(MachineConfigService.Instance.ConfigData.AppConfig.DefaultMaterial);

        if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
        {
            // The default width is 50 in inch mode and 1000 in mm mode, and it is not converted
            // from one to the other.
            Length = App.ToInch(MachineConfigService.Instance.ConfigData.AppConfig.DefaultSheetLength);
            Width = 50;
        }
        else
        {
            Length = MachineConfigService.Instance.ConfigData.AppConfig.DefaultSheetLength;
            Width = 1000;
        }

        BendLimitInfo = "";

        // The registration is tied to this instance, which becomes the message recipient.
        Messenger.Default.Register<BendLimitChangedMessage>(this, BendLimitChanged);
    }

    private void BendLimitChanged(BendLimitChangedMessage m)
    {
        // Angles below 150 show a warning. For example, 120 shows the localized warning followed
        // by " 120°", while 150 or more clears it.
        if (m.MaxAngle < 150)
        {
            BendLimitInfo = App.GetLocString("label_WarningMaxBend") + $" {m.MaxAngle:0}°";
        }
        else
        {
            BendLimitInfo = "";
        }
    }
}
