/*
 * Interactive state for deleting an end bend: Init highlights the profile's first and last
 * sequence steps, and a mouse-up on either one runs DeleteFunction for that side. Any other click,
 * or a click that hits nothing, just ends the state, and Stop clears the selection.
 */
using Seltevik.App.Core;
using devDept.Eyeshot.Control;
using System.Drawing;

namespace Seltevik.App.Drafting
{
    public class DeleteState : DraftingState
    {
        string startEdge = "";
        string endEdge = "";

        public DeleteState()
        {
        }

        public override void HandleMouseUp(Point mousePos)
        {
            base.HandleMouseUp(mousePos);
            string selEdge = DraftingFunction.Model.FindClosestEntity(mousePos, false);

            if (selEdge != "" && (selEdge == startEdge || selEdge == endEdge))
            {
                var function = new DeleteFunction(selEdge==startEdge);
                function.Execute();
            }
            Stop();
        }

        public override void Init()
        {
            base.Init();
            SetDrawingMessage(App.GetLocString("txt_SelectEdge"));
            // Assumes the sequence is not empty; with a single step both IDs are equal, and a
            // click counts as the start.
            startEdge = DraftingFunction.ViewModel.Profile.Sequence[0].ID;
            endEdge = DraftingFunction.ViewModel.Profile.Sequence[DraftingFunction.ViewModel.Profile.Sequence.Count - 1].ID;
            DraftingFunction.Model.SelectEntity(startEdge);
            DraftingFunction.Model.SelectEntity(endEdge);
            DraftingFunction.Model.Invalidate();
        }

        public override void Stop()
        {
            base.Stop();
            DraftingFunction.Model.UnselectEntity();
        }
    }
}
