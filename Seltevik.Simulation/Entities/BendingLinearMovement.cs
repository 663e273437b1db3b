/*
 * Moves a block along one fixed 2D direction, mapped into the XY plane or, when IsPlaneXZ is set,
 * the XZ plane. Each input value becomes a signed distance by subtracting the constructor offset
 * and the adjustable Offset, and is then scaled along the normalized direction. SetTarget only
 * records the goal, and the next Animate frame jumps straight to it and rebuilds the translation.
 * MoveTo(double) applies a value at once. The drawing override pushes the translation onto the
 * model-view matrix, and IsInFrustum culls using the moved centre.
 */
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using Vector2D = Seltevik.Core.Util.Vector2D;

namespace Seltevik.Simulation.Entities
{
    public class BendingLinearMovement : BlockReference
    {

        #region Fields
        private double targetValue;
        private double currentValue;
        private Vector2D direction;
        private Vector3D movement;
        private Transformation customTransform;
        /// <summary>
        /// Fixed offset from the constructor. It is subtracted from every value together with the
        /// adjustable Offset property.
        /// </summary>
        private double _offset;
        #endregion

        #region Properties
        public Transformation CustomTransform { get => customTransform; }
        public Vector2D Direction { get => direction; }

        public double Offset { get; set; }

        public Vector3D Movement { get => movement; }

        public double CurrentValue { get => currentValue; }

        public double TargetValue { get => targetValue; }

        public bool IsPlaneXZ { get; set; } = false;

        /// <summary>
        /// Raw value from the last MoveTo(double) or SetTarget call, kept before any offsets so
        /// that Refresh can recompute the position.
        /// </summary>
        public double RealValue { get; set; }
        #endregion
        public BendingLinearMovement(string blockName, Vector2D h, double offset, bool isPlaneXZ = false) : base(0, 0, 0, blockName, 1, 1, 1, 0)
        {
            IsPlaneXZ = isPlaneXZ;
            this.direction = h.Normalize();
            // Offset starts at 0, so a value of 0 gives a distance of -offset, which is the
            // starting current and target. Movement stays null until a value is set, because
            // Animate returns early while both are equal.
            Offset = 0;
            _offset = offset;
            targetValue = -offset;
            currentValue = -offset;
        }
        protected override void Animate(int frameNumber)
        {
            base.Animate(frameNumber);
            double diff = Math.Abs(currentValue - targetValue);
            // Exact comparison with no stepping. Any difference is covered in a single frame.
            if (diff == 0) return;
            currentValue = targetValue;
            // Example: direction (0,1), offset 10, Offset 0, value 30 gives a distance of 20. That
            // becomes (0,20,0) in the XY plane, or (0,0,20) in the XZ plane, where the 2D Y maps
            // to Z.
            var toVec = direction * currentValue;
            if (IsPlaneXZ)
                movement = new Vector3D(toVec.X, 0, toVec.Y);
            else
                movement = new Vector3D(toVec.X, toVec.Y, 0);
        }

        public override void MoveTo(DrawParams data)
        {
            // The block's own placement is applied first, and the slide is multiplied on top of
            // it. Nothing extra is applied while movement is null.
            base.MoveTo(data);
            if (movement != null)
            {
                customTransform = Transformation.CreateTranslation(movement);
                data.RenderContext.MultMatrixModelView(customTransform);
            }
        }

        public override bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            // Before the first translated draw there is no transform, so the block is treated as
            // visible.
            if (customTransform == null) return true;
            try
            {
                // The centre is moved by the same translation so that culling matches the drawn
                // position. Any exception also counts as visible.
                return base.IsInFrustum(data, customTransform * center, radius);
            }
            catch (Exception)
            {
                return true;
            }
        }

        public void MoveTo(double value)
        {
            RealValue = value;
            currentValue = value - _offset - Offset;
            var toVec = direction * currentValue;
            targetValue = currentValue;
            if (IsPlaneXZ)
                movement = new Vector3D(toVec.X, 0, toVec.Y);
            else
                movement = new Vector3D(toVec.X, toVec.Y, 0);
        }

        /// <summary>
        /// Same displacement as MoveTo(double), but returned as a transformation without changing
        /// any state.
        /// </summary>
        public Transformation GetMovement(double value)
        {
            var toVec = direction * (value - _offset - Offset);
            if (IsPlaneXZ)
                return Transformation.CreateTranslation(toVec.X, 0, toVec.Y);
            else
                return Transformation.CreateTranslation(toVec.X, toVec.Y, 0);
        }

        /// <summary>
        /// Only the target changes here. The block moves on the next Animate frame.
        /// </summary>
        public void SetTarget(double value)
        {
            RealValue = value;
            targetValue = value - _offset - Offset;
        }

        /// <summary>
        /// Re-applies RealValue with the current offsets, so a change to Offset takes effect
        /// immediately.
        /// </summary>
        public void Refresh()
        {
            MoveTo(RealValue);
        }
    }
}
