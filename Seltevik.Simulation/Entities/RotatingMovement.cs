/*
 * Rotates a block about a fixed centre and Axis, which defaults to Z. Animate moves currentValue
 * toward the target by a per-frame speed. The drawing override rebuilds the rotation from
 * currentValue on each draw and applies it to the model-view matrix. IsInFrustum culls using the
 * rotated centre.
 */
using Seltevik.Core.Data;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace Seltevik.Simulation.Entities
{
    public class RotatingMovement : BlockReference
    {
        #region Fields
        private double targetValue;
        private double currentValue;
        private Transformation customTransform;

        private Point3D _center;

        /// <summary>
        /// Per-frame step, rounded to three decimals when set. For example, 0.01234 becomes 0.012.
        /// </summary>
        private double _speed;
        #endregion

        #region Properties
        public Transformation CustomTransform { get => customTransform; }

        public Vector3D Axis { get; set; } = Vector3D.AxisZ;
        #endregion
        public RotatingMovement(string blockName, Point3D center, double speed) : base(0, 0, 0, blockName, 1, 1, 1, 0)
        {
            this.targetValue = 0;
            this.currentValue = 0;
            this._speed = Math.Round(speed,3);
            this._center = center;
        }
        protected override void Animate(int frameNumber)
        {
            base.Animate(frameNumber);
            double diff = Math.Abs(currentValue - targetValue);
            // Snaps when the remaining gap is smaller than one step, so the value never
            // overshoots. After the snap, both comparisons below are false.
            if (diff < _speed) currentValue = targetValue;
            if (currentValue < targetValue) currentValue += _speed;
            else if (currentValue > targetValue) currentValue -= _speed;
        }

        public override void MoveTo(DrawParams data)
        {
            base.MoveTo(data);
            // Rebuilt every draw using the current Axis, so a change to Axis applies on the next
            // frame.
            customTransform = Transformation.CreateRotation(currentValue, Axis, _center);

            data.RenderContext.MultMatrixModelView(customTransform);
        }
        public override bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            // There is no transform before the first draw, so the block is treated as visible.
            if (customTransform == null) return true;
            try
            {
                return base.IsInFrustum(data, customTransform * center, radius);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Sets current and target together, which stops any animation in progress.
        /// </summary>
        public void MoveTo(double value)
        {
            this.currentValue = value;
            this.targetValue = currentValue;
        }

        public void SetTarget(double value)
        {
            this.targetValue = value;
        }
    }
}
