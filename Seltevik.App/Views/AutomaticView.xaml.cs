/*
 * Hosts a 2D Eyeshot simulation viewport in a WPF user control and connects it to application
 * messages. The constructor builds and configures the viewport and registers for three messages.
 * The machine model is loaded only when the main window reports it has rendered; the viewport then
 * goes online, animates, and moves its stopper to the gripper's PLC position. Process messages set
 * the gripper state or remove the sheet, and window closing stops the animation.
 */
using System.Windows.Controls;
using Seltevik.App.Core;
using Seltevik.App.ViewModels;
using Seltevik.Localization.Properties;
using Seltevik.PLC;
using Seltevik.Core;
using Seltevik.PLC.Data;
using Seltevik.Simulation;
using devDept.Eyeshot.Entities;
using GalaSoft.MvvmLight.Messaging;
using Seltevik.App.Messages;
using Seltevik.App;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;

namespace Seltevik.App.Views
{
    public partial class AutomaticView : UserControl, IView
    {
        /// <summary>
        /// Set after the first load so that a repeated rendered message does not reload the model
        /// or start a second animation.
        /// </summary>
        private bool modelLoaded = false;
        public SimulationViewport_2D Model1;
        public AutomaticView()
        {
            InitializeComponent();
            // The constructor only builds the viewport; loading the model waits for this message.
            Messenger.Default.Register<MainWindowRenderedMessage>(this, LoadMachine);
            Messenger.Default.Register<MainWindowClosingMessage>(this, OnClosing);
            Model1 = new SimulationViewport_2D(true);
            Model1.MultiTouch.UseWindowsMessages = true;
            Model1.InitializeViewports();
            Model1.Size = new System.Drawing.Size(1300, 900);
            Model1.ActiveViewport.Rotate.Enabled = false;
            Model1.ActiveViewport.OriginSymbols.Add(new OriginSymbol());
            Model1.ActiveViewport.OriginSymbol.Visible = false;
            Model1.ActiveViewport.CoordinateSystemIcon = CoordinateSystemIcon.GetDefaultCoordinateSystemIcon();
            Model1.ActiveViewport.CoordinateSystemIcon.Visible = true;
            Model1.ActiveViewport.CoordinateSystemIcon.IsEnabled = true;
            Model1.ActiveViewport.CoordinateSystemIcon.Lighting = false;
            simu.Children.Add(Model1);
            Messenger.Default.Register<ProcessExecuteMessage>(this, ProzessExecute);
        }

        private void ProzessExecute(ProcessExecuteMessage m)
        {
            // A null profile removes the sheet. With a profile, the gripper changes only in
            // IDLE_PROCESSING, and other states leave it as it is.
            if (m.Profile != null)
            {
                if (m.State == MainMachineState.IDLE_PROCESSING)
                {
                    // For example, IsGripperOff true disables the gripper.
                    Model1.IsGripperEnabled = !m.Profile.BendSetup.IsGripperOff;
                }
            }
            else
            {
                Model1.RemoveSheet();
            }
        }
        /// <summary>
        /// Chains to the parameterless constructor, so the viewport and registrations exist before
        /// DataContext is set.
        /// </summary>
        public AutomaticView(AutomaticViewModel viewModel) : this()
        {
            DataContext = viewModel;
        }


        public void ViewChanged()
        {
            Point lowerBend = Model1.GetLowerBend();
            Point upperBend = Model1.GetUpperBend();
        }

        private void OnClosing(MainWindowClosingMessage msg)
        {
            // Stops the animation that LoadMachine started.
            Model1.StopAnimation();
        }
        private void LoadMachine(MainWindowRenderedMessage msg)
        {
            if (!modelLoaded)
            {

                Model1.SetView(devDept.Eyeshot.viewType.Left);
                Model1.LoadMachineModel2();
                Model1.Entities.Regen();
                Model1.IsManualMoveGripper = false;
                Model1.UpdateBoundingBox();
                Model1.AdjustNearAndFarPlanes();
                Model1.Invalidate();
                modelLoaded = true;
                Model1.SetOnline();
                Model1.StartAnimation(5);
                // Uses element 0 of the gripper's CurrentPosition from the PLC service singleton.
                Model1.MoveStopper(PLC.PLC.Instance.Service.Gripper.CurrentPosition[0]);
            }

        }
    }
}
