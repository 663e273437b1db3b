namespace Seltevik.App.ViewModels
{
    public partial class AutomaticViewModel
    {
        /// <summary>
        /// Shows the selected step in the machine view: the stopper at the position of its move step and the angle of a bend
        /// </summary>
        private void UpdateView()
        {
            // Without a usable move step the stopper goes to 0 with H1 0; steps other than bends
            // show angle 0.
            var moveStep = GetValidMoveStep();
            StopperPos = moveStep?.Value ?? 0;
            BendAngle = SelectedCommandStep.IsBendStep ? SelectedCommandStep.Value : 0;
            SimulationModel?.MoveStopper(StopperPos, moveStep?.H1 ?? 0);
        }
    }
}
