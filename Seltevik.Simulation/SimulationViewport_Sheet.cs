/*
 * Shows a sheet-bending simulation in an Eyeshot design view, with the sheet model on its own
 * "Sheet" layer, a bend-line marker and a movable stopper. Public calls are queued onto the WPF
 * dispatcher with InvokeAsync. A DispatcherTimer animates bending: each tick steps currentAngle
 * toward targetAngle, re-bends the sheet and rebuilds the "Sheet" layer. That layer is created in
 * OnHandleCreated, so LoadSheet and the tick handler rely on the handle existing first.
 */
using Seltevik.Core.Data.profex;
using Seltevik.Core.Material;
using Seltevik.Simulation.Sheet.v2;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Seltevik.Simulation
{
    public class SimulationViewport_Sheet : Design
    {
        /// <summary>
        /// Raised after the "Sheet" layer exists, so subscribers can load a sheet at that point.
        /// </summary>
        public event EventHandler HandleCreated;
        protected virtual void OnHandleCreated()
        {
            HandleCreated?.Invoke(this, EventArgs.Empty);
        }
        public bool IsCreated => IsHandleCreated;

        private Line? bendPos;
        private Line? backPos;
        private Line table;
        LinearPath? stopper;

        public Material Material { get; set; }

        /// <summary>
        /// Absolute X of the stopper; MoveStopper translates by the difference from this value
        /// because Translate is relative.
        /// </summary>
        private double stopperPos = 20;

        Seltevik.Simulation.Sheet.v2.Sheet? _theSheet = null;

        DispatcherTimer _timer1 = new DispatcherTimer();

        double currentAngle = 0;
        double targetAngle = 0;
        public bool IsBendFinished => _timer1.IsEnabled == false;
        public SimulationViewport_Sheet()
        {
            this.AskForAntiAliasing = true;
            this.AskForHardwareAcceleration = true;

           
            _timer1.Interval = TimeSpan.FromMilliseconds(100);
            _timer1.Tick += _timer1_Tick;
        }

        private void _timer1_Tick(object? sender, EventArgs e)
        {      
            // Each tick adds a tenth of the target, and the sign of the target sets the direction.
            // For 90 that is 9 per tick, reaching 90 after ten ticks, about one second at 100 ms.
            // The snap below absorbs drift within 4.5.
            currentAngle += targetAngle*0.1;
            if (Math.Abs(targetAngle - currentAngle) < Math.Abs(targetAngle * 0.1) / 2)
                currentAngle = targetAngle;
            _theSheet.Bend(currentAngle);

            // Comparing magnitudes also stops negative bends, for example -90 once currentAngle
            // reaches -90.
            if (Math.Abs(currentAngle) >= Math.Abs(targetAngle))
                _timer1.IsEnabled = false;

            // The layer is cleared first so the sheet's entities are not added to it twice.
            Layers.Empty("Sheet");
            Entities.AddRange(_theSheet.Entities, "Sheet");
            Entities.Regen();
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ActiveViewport.DisplayMode = displayType.Flat;
            AntiAliasing = true;
            Rendered.ShadowMode = shadowType.None;
            Rendered.SilhouettesDrawingMode = silhouettesDrawingType.Never;

            this.Viewports[0].OriginSymbol.Visible = true;

            this.Layers.Add("Sheet");
            OnHandleCreated();
            ZoomFit();
        }
        public void Init()
        {
            bendPos = new Line(0, 10, 0, -10);
            bendPos.Color = Color.Red;
            bendPos.ColorMethod = colorMethodType.byEntity;
            Entities.Add(bendPos);

            backPos = new Line(1150, 10, 1150, -10);
            backPos.LineWeight = 5;
            backPos.Color = Color.Red;
            backPos.ColorMethod = colorMethodType.byEntity;

            table = new Line(0, 0, 1150, 0);
            table.LineWeight = 1;
            table.Color = Color.Black;
            table.ColorMethod = colorMethodType.byEntity;

            stopper = new LinearPath(Plane.XY, new Point2D[] { new Point2D(0, 15), new Point2D(0, 0), new Point2D(15, 0) });
            stopper.Color = Color.Green;
            stopper.ColorMethod = colorMethodType.byEntity;
            // The path is built at the origin and then shifted to stopperPos, which may already
            // hold a value set by MoveStopper before Init.
            stopper.Translate(stopperPos, 0, 0);
            Entities.Add(stopper);
        }

        private void SetSheetColor(Color c)
        {
            Layers["Sheet"].Color = c;
        }
        public void MoveStopper(double position)
        {
            Application.Current.Dispatcher.InvokeAsync((() =>
            {
                // Before Init there is no stopper entity, so only the position is stored and Init
                // applies it later; the sheet is moved only once the stopper exists.
                if (stopper != null)
                {
                    _theSheet?.MoveTo(position);

                    stopper.Translate(position - stopperPos, 0, 0);
                    stopperPos = position;
                }
                else
                {
                    stopperPos = position;
                }

                Entities.Regen();
                Invalidate();
            }));
        }

        public void LoadSheet(Profex profile, BendingConfig config)
        {
            Application.Current.Dispatcher.InvokeAsync((() =>
            {
                this.Layers.Empty("Sheet");
                _theSheet = new Seltevik.Simulation.Sheet.v2.Sheet(profile, config);
                Entities.AddRange(_theSheet.Entities, "Sheet");
                Entities.Regen();
                Invalidate();
            }));
        }

        /// <summary>
        /// Blocks the caller, polling every 10 ms, until the tick handler disables the timer. The
        /// handler runs on the dispatcher thread, so that thread must stay free meanwhile. A zero
        /// angle or no loaded sheet returns at once.
        /// </summary>
        private void Bend(double angle)
        {
            if (_theSheet != null)
            {
                if (angle == 0) return;
                currentAngle = 0;
                targetAngle = angle;
                _timer1.IsEnabled = true;
                while (_timer1.IsEnabled)
                    Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Both directions pass the angle through unchanged, so the direction comes only from its
        /// sign.
        /// </summary>
        public void BendDown(double angle)
        {
            Bend(angle);
        }
        public void BendUp(double angle)
        {
            Bend(angle);
        }
        public void FlipSheet()
        {
            Application.Current.Dispatcher.InvokeAsync((() =>
            {
                _theSheet.Flip();
                Entities.Regen();
                Invalidate();
            }));
        }

        /// <summary>
        /// Only repaints; the sheet geometry is not changed here.
        /// </summary>
        public void RotateSheet()
        {
            Invalidate();
        }
    }
}
