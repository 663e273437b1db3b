/*
 * Shows the current profile's sheet in a 3D model control, loading it only after the control's
 * window handle exists; InitView rebuilds the scene from the view model's profile and bending
 * settings.
 */
using Seltevik.App.ViewModels;
using Seltevik.Simulation.Sheet.v2;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Control;
using Notification.Wpf.Constants;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Geometry = devDept.Geometry;
using Seltevik.App.Core;
using Seltevik.App.Views.Dialogs;

namespace Seltevik.App.Views
{
    /// <summary>
    /// Interaction logic for SimulationView.xaml
    /// </summary>
    public partial class SimulationView : UserControl, IView
    {
        private SimulationViewModel ViewModel { get => DataContext as SimulationViewModel; }
        bool isCreated = false;//needed because regen(); in Model1_HandleCreated(object sender, EventArgs e);
        public SimulationView()
        {
            InitializeComponent();
            Model1.HandleCreated += Model1_HandleCreated;
        }
        /// <summary>
        /// Runs once the handle exists: marks the view as created, loads the sheet, fits and
        /// regenerates it, and focuses the control.
        /// </summary>
        private void Model1_HandleCreated(object sender, EventArgs e)
        {
            isCreated = true;
            InitView();
            Model1.ZoomFit();
            Model1.Entities.Regen();
            Model1.Focus(); //to make zoom functionality work without clicking
        }
        /// <summary>
        /// DataContext is set before InitializeComponent, so the view model is in place when the
        /// XAML loads.
        /// </summary>
        public SimulationView(SimulationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            Model1.HandleCreated += Model1_HandleCreated;
        }

        /// <summary>
        /// Reloads the sheet from the profile, clearing previous entities first; it does nothing
        /// before the handle exists, so earlier calls have no effect until the HandleCreated
        /// handler runs it.
        /// </summary>
        public void InitView()
        {
            if (isCreated)
            {
                Model1.Entities.Clear();
                Model1.Init();

                BendingConfig bending = new BendingConfig();
                bending.ColorSide = ViewModel.Profile.ColorSide;
                // BowIndex 0 means reversed loading, and StartShortPartInside inverts that:
                // BowIndex 0 with the flag set gives false, BowIndex 1 with it set gives true.
                bending.LoadedReversed = ViewModel.Profile.BendSetup.BowIndex == 0;
                if (ViewModel.Profile.BendSetup.StartShortPartInside) bending.LoadedReversed = !bending.LoadedReversed;

                Model1.LoadSheet(ViewModel.Profile.Export(), bending);

                Model1.ZoomFit(50);
                Model1.Invalidate();
            }
        }

        public void ViewChanged()
        {
        }
    }
}
