/*
 * Drafting tools derive from this base state; its mouse, overlay and value-entry handlers do
 * nothing until overridden, and IsFinished tells the owner whether the tool has ended.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Drawing;
using Point = System.Drawing.Point;

namespace Seltevik.App.Drafting
{
    public class DraftingState : DraftingFunction
    {
        public bool IsFinished { get; set; } = false;

        public virtual void Init()
        {
            IsFinished = false;
        }

        /// <summary>
        /// Clears both messages and the selection, sets the view model's function to Nothing and
        /// marks the tool finished; DraftingShape and MeasureFunction call it after their own
        /// steps.
        /// </summary>
        public virtual void Stop()
        {
            SetErrorMessage("");
            SetDrawingMessage("");
            Model.Entities.ClearSelection();
            DraftingFunction.ViewModel.SelectedDraftingFunction = Seltevik.App.ViewModels.DraftingFunction.Nothing;
            IsFinished = true;
        }

        protected void SetErrorMessage(string message)
        {
            DraftingFunction.ViewModel.HotErrorMessage = message;
        }

        protected void SetDrawingMessage(string message)
        {
            DraftingFunction.ViewModel.DrawingMessage = message;
        }

        public virtual void DrawOverlay() { }

        public virtual void HandleMouseDown(Point mousePos) { }
        public virtual void HandleMouseMove(Point mousePos) { }

        public virtual void HandleMouseUp(Point mousePos) { }

        public virtual void OnEnterValue(double value) { }



    }
}
