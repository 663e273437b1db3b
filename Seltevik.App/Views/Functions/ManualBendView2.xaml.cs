/*
 * Lets the user set a bend angle by dragging a line around its origin with mouse or touch, and
 * redraws that line from the view model. The pointer position relative to line1 becomes an angle
 * snapped to 5-degree steps and clamped to MaxAngle. That angle goes to AngleUp when negative and
 * AngleDown when positive on the ManualBendViewModel, then both lines are redrawn. A
 * "ManualBendChanged" message and the first layout pass read the angles back to redraw. isPressed
 * marks a drag in progress, and wasTouchUp makes the next move or leave event end it.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Seltevik.App.Views.Functions
{
    /// <summary>
    /// Lógica de interacción para ManualBendView2.xaml
    /// </summary>
    public partial class ManualBendView2 : UserControl
    {
        /// <summary>
        /// True while a drag is active; set by the mouse-down handlers and cleared on mouse-up or
        /// by the touch-up and distance checks.
        /// </summary>
        bool isPressed;
        Vector startVec;
        /// <summary>
        /// Lets the layout handler draw the initial angle once, after a data context is present.
        /// </summary>
        private bool firstShow = true;
        bool wasTouchUp = false;
        public ManualBendView2()
        {
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, Notification);
            isPressed = false;
        }
        private void Notification(NotificationMessage msg)
        {
            if (msg.Notification == "ManualBendChanged")
            {
                var dataContext = this.DataContext as ViewModels.Functions.ManualBendViewModel;
                if (dataContext != null)
                {
                    // AngleDown takes priority; AngleUp is negated so the line is drawn above
                    // horizontal, and both zero draws it flat.
                    if (dataContext.AngleDown > 0)
                        UpdateLine(dataContext.AngleDown);
                    else if (dataContext.AngleUp > 0)
                        UpdateLine(-dataContext.AngleUp);
                    else
                        UpdateLine(0);
                }
            }
        }

        private void Polyline_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var dataContext = this.DataContext as ViewModels.Functions.ManualBendViewModel;
            // No drag starts while pinch mode is enabled.
            if (dataContext.EnablePinch) return;
            isPressed = true;
            var p = e.GetPosition(line1);
            startVec = new Vector(p.X, p.Y);
        }
        private void HandleMouseMove(Point pos, double grid = 5)
        {
            var pVec = new Vector(pos.X, pos.Y);
            var border = new Vector(-100, 0);
            // Angle from the pointer to the leftward axis, snapped to the grid; e.g. pointer at
            // (-100,-100) gives -45, and a raw 47 rounds to 45.
            var angle = Math.Round(Vector.AngleBetween(pVec, border) / grid) * grid;
            var dataContext = this.DataContext as ViewModels.Functions.ManualBendViewModel;
            // Clamps the snapped angle to the range -MaxAngle to MaxAngle.
            if (angle < -dataContext.MaxAngle) angle = -dataContext.MaxAngle;
            if (angle > dataContext.MaxAngle) angle = dataContext.MaxAngle;
            
            if (dataContext != null)
            {
                // Only one of the two properties is written per move; a negative angle is stored
                // in AngleUp as a positive value.
                if (angle < 0)
                {
                    dataContext.AngleUp = -angle;
                }
                else
                {
                    dataContext.AngleDown = angle;
                }
                UpdateLine(angle);
            }
        }
        private void UpdateLine(double angle)
        {
            double a = angle * Math.PI / 180;
            var x1 = -Math.Cos(a) * 200;
            var y1 = Math.Sin(a) * 200;
            line1.X2 = x1;
            line1.Y2 = y1;

            line2.X2 = x1;
            line2.Y2 = y1;
        }
        private void Polyline_MouseMove(object sender, MouseEventArgs e)
        {
            if (isPressed)
            {
                var pos = e.GetPosition(line1);
                HandleMouseMove(pos, 5);
                // After a touch lift, this move applies the final position and then ends the drag.
                if (wasTouchUp)
                {
                    wasTouchUp = false;
                    isPressed = false;
                }
            }
        }

        private void Polyline_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isPressed = false;
            wasTouchUp = false;
        }

        private void Polyline_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isPressed)
            {
                var pos = e.GetPosition(line1);
                HandleMouseMove(pos, 5);
                if (wasTouchUp)
                {
                    wasTouchUp = false;
                    isPressed = false;
                }
            }
        }
        private void Path_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isPressed)
            {
                var pos = e.GetPosition(line1);
                // 100*100*4 is 200 squared, the line length, so leaving the path beyond the line's
                // reach ends the drag.
                if (pos.X * pos.X + pos.Y * pos.Y > 100 * 100 * 4 || wasTouchUp)
                {
                    isPressed = false;
                    wasTouchUp = false;
                }
            }
        }
        private void Path_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var dataContext = this.DataContext as ViewModels.Functions.ManualBendViewModel;
            if (dataContext.EnablePinch) return;
            var pos = e.GetPosition(line1);
            // A press on the path moves the line to that point at once, then starts a drag.
            HandleMouseMove(pos, 5);
            isPressed = true;
        }
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Layout passes repeat, so only the first pass with a data context draws.
            if (!firstShow) return;
            var dataContext = this.DataContext as ViewModels.Functions.ManualBendViewModel;

            if (dataContext != null)
            {
                if (dataContext.AngleDown > 0)
                    UpdateLine(dataContext.AngleDown);
                else if (dataContext.AngleUp > 0)
                    UpdateLine(-dataContext.AngleUp);
                else
                    UpdateLine(0);
                firstShow = false;
            }
        }
        private void Path_MouseMove(object sender, MouseEventArgs e)
        {
            if (isPressed)
            {
                var pos = e.GetPosition(line1);
                HandleMouseMove(pos, 5);
                if (wasTouchUp)
                {
                    wasTouchUp = false;
                    isPressed = false;
                }
            }
        }
        private void Path_TouchUp(object sender, TouchEventArgs e)
        {
            isPressed = false;
            // The drag ends on the following move or leave event rather than here.
            wasTouchUp = true;
        }
    }
}
