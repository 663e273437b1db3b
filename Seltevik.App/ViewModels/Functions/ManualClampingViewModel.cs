/*
 * Shows the clamp's live position and the clamp gap derived from it. It also keeps a minimum clamp
 * distance, computed from the selected material's clamp force, in step with the PLC through
 * WriteMinDistToPLC. Clamping state events update Position and Distance, while construction and
 * material-change messages rerun UpdateView. The minimum distance is stored in millimetres and
 * shown in inches when the inch setting is on.
 */
#region

using System;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.Config;
using Seltevik.PLC;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Util;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

  #endregion

namespace Seltevik.App.ViewModels.Functions
{
public partial class ManualClampingViewModel : BaseViewModel
{
    /// <summary>
    /// Source of the selected material used by UpdateView.
    /// </summary>
    private readonly ManualModeViewModel manualModeViewModel;

    private double _position;
    private double _distance;
    /// <summary>
    /// Held in millimetres whatever the unit setting; the getter converts for display.
    /// </summary>
    private double _minDistance;

    public double Position
        {
        get => _position;

        set
        {
            if (_position == value)
            {
                return;
                }

            RaisePropertyChanged(nameof(Position), ref _position, value);
            }
        }

    public double Distance
        {
        get => _distance;

        set
        {
            if (_distance == value)
            {
                return;
            }

            RaisePropertyChanged(nameof(Distance), ref _distance, value);
                }
            }

    /// <summary>
    /// Negative input is ignored. In inch mode the value is converted to millimetres before it is
    /// stored, and every accepted change is written to the PLC.
    /// </summary>
    public double MinDistance
        {
        get => MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? App.ToInch(_minDistance) : _minDistance;
        set
        {
            if (_minDistance == value) return;

            if (value < 0) return;

            if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
                _minDistance = App.ToMM(value);
                RaisePropertyChanged(nameof(MinDistance));
            }
            else
            {
                RaisePropertyChanged(nameof(MinDistance), ref _minDistance, value);
            }

            WriteMinDistToPLC();
        }
    }

    public string LabelActDistance
        {
        get => MachineConfigService.Instance.ConfigData.AppConfig.IsInch
            ? App.GetLocString("label_ClampDistINCH")
            : App.GetLocString("label_ClampDist");
        }

    public ManualClampingViewModel(ManualModeViewModel vm)
        {
        manualModeViewModel = vm;

        PLC.PLC.Instance.Service.Clamping.ClampingStateChanged += Clamping_ClampingStateChanged;

        Messenger.Default.Register<MaterialChangedMessage>(this, MaterialChanged);

        UpdateView();
        }

    private void MaterialChanged(MaterialChangedMessage m)
        {
        UpdateView();
        }

    /// <summary>
    /// Distance is derived from the actual position, converted to inches if configured, and raised
    /// to 0 if negative. A single event can therefore notify Distance up to three times.
    /// </summary>
    private void Clamping_ClampingStateChanged(object? sender, ClampingStateChangedEventArgs e)
        {
        Position = e.ClampingState.ActualPosition;
        Distance = ClampingMotor.AngleToDistance(Position, true);

        if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
            {
            Distance = App.ToInch(Distance);
            }

        if (Distance < 0)
            {
            Distance = 0;
            }
        }

    public string Unit
        {
        get => MachineConfigService.Instance.ConfigData.AppConfig.IsInch ? "inch" : "mm";
        }

    /// <summary>
    /// The minimum distance is rounded to one decimal in millimetres, and the field is written
    /// directly. This bypasses the setter's checks, so the PLC write always happens. Any exception,
    /// such as a missing selected material, falls back to MinDistance = 0 through the setter, which
    /// notifies and writes only if the stored value is not already 0.
    /// </summary>
    public void UpdateView()
        {
        try
            {
            _minDistance = Math.Round(
                ClampingMotor.AngleToDistance(
                    manualModeViewModel.MaterialViewModel.SelectedMaterial!.MaterialBendInfo.ClampForce, true),
                1);
            if (_minDistance < 0) _minDistance = 0;
            RaisePropertyChanged("MinDistance");

            WriteMinDistToPLC();
            }
        catch (Exception)
            {
            MinDistance = 0;
            }
        }
    }
}
