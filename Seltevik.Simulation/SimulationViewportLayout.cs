/*
 * Hosts the machine simulation in an Eyeshot design control. The constructor requests
 * anti-aliasing and hardware acceleration and initializes the controller singleton. Creating the
 * handle switches to rendered display and raises ReadyToLoad. LoadMachineAsync builds a Machine on
 * a background task while a progress bar is drawn in the overlay. A continuation on the caller's
 * synchronization context then copies the blocks and entities of MachinePart into the scene,
 * raises LoadingFinished and hides the bar.
 */
using Seltevik.Simulation.Components;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;

namespace Seltevik.Simulation
{
    public class SimulationViewportLayout : Design
    {
        /// <summary>
        /// Drawn by DrawOverlay only while Visible, which LoadMachineAsync sets and
        /// OnLoadingFinished clears.
        /// </summary>
        private MyProgressBar myProgr = new MyProgressBar();


        public event EventHandler ReadyToLoad;
        protected virtual void OnReadyToLoad()
        {
            ReadyToLoad?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler LoadingFinished;

        /// <summary>
        /// Mutates Blocks, Entities and Materials, so it runs through the UI-context continuation
        /// rather than on the loading task.
        /// </summary>
        protected virtual void OnLoadingFinished() // i.e. progress complete
        {
            try
            {
                for (int i = 0; i < MachinePart.Blocks.Count; i++)
                {
                    for (int j = 0; j < MachinePart.Blocks[i].Entities.Count; j++)
                    {
                        string name = MachinePart.Blocks[i].Entities[j].MaterialName;
                        if (name != null)
                        {
                            // MaterialName is read as "R,G,B", with anything after an underscore
                            // in the third part dropped: "200,10,30_steel" gives Color(200,10,30).
                            string[] values = name.Split(',');

                            // Names with fewer than three parts, non-numeric parts or values
                            // outside 0–255 throw here; the entity is skipped and its block is
                            // still added.
                            try
                            {
                                int indexOfFirstOccurrence = values[2].IndexOf('_');
                                if (indexOfFirstOccurrence >= 0)
                                {
                                    values[2] = values[2].Substring(0, indexOfFirstOccurrence);
                                }

                                Material material = new Material(name, Color.FromArgb(Int32.Parse(values[0]), Int32.Parse(values[1]), Int32.Parse(values[2])));
                                // Checks by name, so a material whose name is already registered
                                // is not added a second time.
                                if (!Materials.Contains(name))
                                    Materials.Add(material);
                            }
                            catch { }
                        }
                    }
                    Blocks.Add(MachinePart.Blocks[i]);
                }
                for (int i = 0; i < MachinePart.Entities.Count; i++)
                {
                    Entities.Add(MachinePart.Entities[i]);
                }
            }
            catch(Exception e) {
                Debug.WriteLine(e.Message);
            }
            LoadingFinished?.Invoke(this, EventArgs.Empty); // only raise the event if any object has subscribed to it
            myProgr.Visible = false;
        }

        public SimulationViewportLayout()
        {

            AskForAntiAliasing = true;
            AskForHardwareAcceleration = true;

            Seltevik.Simulation.Controller.SimulationController.Instance.Initialize();
        }

        public void LoadMachineAsync()
        {
            myProgr.Visible = true;
            // Each progress tick adds 5 to the bar value.
            Machine.ProgressTick += Machine_ProgressTick;
            // Create a background task
            Task backgroundTask = new Task(() =>
            {
                this.LoadMachine();
            });

            // Continue with a UI update when the task is completed
            Task uiUpdateTask = backgroundTask.ContinueWith(t =>
            {
                this.OnLoadingFinished();
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Start the background task
            backgroundTask.Start();
        }

        private void Machine_ProgressTick(object? sender, EventArgs e)
        {
            myProgr.Value += 5; // tick the counter
        }

        public void ResetView()
        {
            // The trimetric view is zoomed to fit first, so the rotations that follow turn around
            // the framed model.
            SetView(viewType.Trimetric);
            ZoomFit();

            // This rotation is necessary to have a 
            // nice 3D view when zoomed in
            RotateUp(135);
            RotateLeft(95);
            RotateUp(55);
            RotateLeft(35);
            ZoomFit();

            Invalidate();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Stops the animation before disposing the controller singleton that the constructor
            // initialized.
            StopAnimation();
            Seltevik.Simulation.Controller.SimulationController.Instance.Dispose();
            base.OnHandleDestroyed(e);
        }
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            ActiveViewport.DisplayMode = devDept.Eyeshot.displayType.Rendered;
            AntiAliasing = true;

            // Raised only after the base handle exists, so subscribers act on a created control.
            OnReadyToLoad();

            Rendered.ShadowMode = shadowType.None;
            Rendered.SilhouettesDrawingMode = silhouettesDrawingType.Always;
            // load the progressBar
            ProgressBar.Visibility = System.Windows.Visibility.Visible;
            ProgressBar.Lighting = false;


        }

        protected override void DrawOverlay(DrawSceneParams data)
        {
            base.DrawOverlay(data);

            if (myProgr.Visible)
            {
                // The custom bar is drawn into the active viewport.
                data.Viewport = Viewports[ActiveViewportIndex];
                myProgr.Draw(data);
            }
        }

        /// <summary>
        /// Runs on the background task; a failed construction is only logged and leaves theMachine
        /// unchanged.
        /// </summary>
        private void LoadMachine()
        {
            try
            {
                theMachine = new Machine();
            }
            catch (Exception ex) {
                Debug.WriteLine(ex.Message);
            }
        }

        private Machine theMachine;
        private Action<Task> action;
    }
}
