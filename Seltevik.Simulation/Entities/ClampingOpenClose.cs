/*
 * Rotates a block about a pivot read from the design data's F3 point. The rotation is about the Z
 * axis in the XY plane, or about -Y when IsPlaneXZ is set. Animate walks currentValue toward the
 * target in steps of 0.001 per frame. The drawing override rebuilds the rotation from currentValue
 * on every draw and multiplies it onto the model-view matrix. MoveTo(double) jumps straight to a
 * value, and SetTarget starts an animated approach.
 */
using Seltevik.Config;
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace Seltevik.Simulation.Entities
{
    public class ClampingOpenClose : BlockReference
    {

        #region Fields
        private double targetValue;
        private double currentValue;
        private Transformation customTransform;

        /// <summary>
        /// Rotation pivot, fixed at construction. In the XZ mapping the design point's 2D Y is
        /// placed on Z.
        /// </summary>
        private Point3D _center;
        #endregion

        #region Properties
        public Transformation CustomTransform { get => customTransform; }

        public double CurrentValue { get => currentValue; }
        public bool IsPlaneXZ { get; set; } = false;

        #endregion
        public ClampingOpenClose(string blockName, bool isPlaneXZ = false) : base(0, 0, 0, blockName, 1, 1, 1, 0)
        {
            this.targetValue = 0;
            this.currentValue = 0;
            this.IsPlaneXZ = isPlaneXZ;
            var d = MechDesignData.GetDesignData();
            if (this.IsPlaneXZ)
                _center = new Point3D(d.F3.X, 0, d.F3.Y);
            else
                _center = new Point3D(d.F3.X, d.F3.Y, 0);
        }
        protected override void Animate(int frameNumber)
        {
            base.Animate(frameNumber);
            double diff = Math.Abs(currentValue - targetValue);
            // Snaps to the target once within one step, after which neither branch below runs.
            // Example: current 0 and target 0.0025 step to 0.001, then 0.002; the gap of 0.0005
            // then snaps to 0.0025.
            if (diff < 0.001) currentValue = targetValue;
            if (currentValue < targetValue) currentValue += 0.001;
            else if (currentValue > targetValue) currentValue -= 0.001;
        }

        public override void MoveTo(DrawParams data)
        {
            base.MoveTo(data);
            // Rebuilt on every draw, so the rotation always reflects the current angle even when
            // Animate has stopped changing it.
            if (IsPlaneXZ)
                customTransform = new Rotation(currentValue, Vector3D.AxisMinusY, _center);
            else
                customTransform = new Rotation(currentValue, Vector3D.AxisZ, _center);

            data.RenderContext.MultMatrixModelView(customTransform);
        }
        public override bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            if (customTransform == null) return true;
            try
            {
                return base.IsInFrustum(data, customTransform * center, radius);
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Setting both values leaves Animate nothing to step.
        /// </summary>
        public void MoveTo(double value)
        {
            this.currentValue = value; 
            this.targetValue = currentValue;
        }

        /// <summary>
        /// Returns the same rotation with the pivot shifted by dx and dy in the active plane,
        /// without touching the entity's state.
        /// </summary>
        public Transformation GetMovement(double value, double dx, double dy)
        {
            if (IsPlaneXZ)
                return Transformation.CreateRotation(value, Vector3D.AxisMinusY, new Point3D(_center.X + dx, 0, _center.Z + dy));
            else
                return Transformation.CreateRotation(value, Vector3D.AxisZ, new Point3D(_center.X + dx, _center.Y + dy));
        }

        public void SetTarget(double value)
        {
            this.targetValue = value;
        }
    }
}
