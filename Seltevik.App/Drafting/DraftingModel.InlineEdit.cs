using System;
using System.Windows;
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.Config;
using devDept.Eyeshot.Control;

namespace Seltevik.App.Drafting;

public partial class DraftingModel : Design
{
    /// <summary>
    /// The keyboard of an inline edit closed: with Enter the edited value goes to the selected step
    /// (length, curve width, conicity or angle), or to the freehand sketch waiting for its length.
    /// </summary>
    private void ShowKeyboard(ShowKeyboardMessage message)
    {
        // Only the moment the keyboard closes matters, and only while an inline edit is open.
        if (message.IsKeyboardVisible || !isInlineEdit)
            return;

        // The flag is cleared first, so a second close message for the same edit is ignored.
        isInlineEdit = false;
        ViewModel.InputVisible = Visibility.Hidden;

        var value = ViewModel.Profile.EditField;
        // Only inch-tagged fields were multiplied by inchFactor; angles tagged "°" keep their
        // value.
        if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch && ViewModel.InputTag == "inch")
            value /= inchFactor;

        if (!message.IsEnter)
        {
            UnselectEntity();
            return;
        }

        // An unfinished shape takes the value itself, and no undo snapshot is pushed.
        if (_draftingShape != null && !_draftingShape.IsFinished)
        {
            _draftingShape.OnEnterValue(value);
            return;
        }

        var step = GetSequenceStepById(selectedEntityId);
        if (step == null)
            return;

        PushUndoSnapshot();

        // This order follows ShowInlineEdit: angle for arcs, then conicity, then curve width, then
        // length.
        if (isArc)
            step.Angle = value;
        else if (ViewModel.ConicityMenuSelected)
        {
            step.Conicity = value;
            ConicityChanged = true;
        }
        else if (step is SequenceCurve curve)
            curve.CurveWidth = value;
        else
            step.Length = value;

        ViewModel.EditMenuSelected = false;
        ViewModel.ConicityMenuSelected = false;

        GetProfileFromSequence();
        FullRefresh();
        Invalidate();
    }
}
