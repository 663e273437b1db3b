/*
 * Moves a block along a two-leg path in the XY plane, or the XZ plane when IsPlaneXZ is set. The
 * first leg runs along h1 for h1's length, and any remaining distance continues along h2. Animate
 * steps the travelled distance toward the target by 2 units per frame and recomputes the
 * translation each frame. The drawing override applies that translation, and IsInFrustum culls
 * using the moved centre. MoveTo(double) jumps directly to a distance.
 */
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Linq;
using Vector2D = Seltevik.Core.Util.Vector2D;

namespace Seltevik.Simulation.Entities
{
    public class TableMovement : BlockReference
    {

        #region Fields
        private double targetValue;
        private double currentValue;
        private Transformation customTransform;
        private Vector3D movement;
        /// <summary>
        /// First leg of the path. It is stored unnormalized because its length sets where the
        /// second leg starts.
        /// </summary>
        private Vector2D table1;
        private Vector2D table2;
        #endregion

        #region Properties

        public double TargetValue { get => targetValue; }

        public bool IsPlaneXZ { get; set; } = false;
        #endregion

        public TableMovement(string blockName, Vector2D h1, Vector2D h2, bool isPlaneXZ = false) : base(0, 0, 0, blockName, 1, 1, 1, 0)
        {
            this.table1 = h1;
            this.table2 = h2;
            this.IsPlaneXZ = isPlaneXZ;
        }
        protected override void Animate(int frameNumber)
        {
            base.Animate(frameNumber);
            double diff = Math.Abs(currentValue - targetValue);
            // Within 2 units the value snaps to the target. Otherwise it advances by exactly 2 per
            // frame.
            if (diff < 2) currentValue = targetValue;
            if (currentValue < targetValue) currentValue += 2;
            else if (currentValue > targetValue) currentValue -= 2;
            // Recomputed on every frame, including at rest, so movement is non-null after the
            // first Animate call.
            movement = GetMovement(currentValue);
        }

        public override void MoveTo(DrawParams data)
        {
            base.MoveTo(data);
            // Movement is null until the first Animate or MoveTo(double) call. Until then only the
            // block's own placement is drawn.
            if (movement != null)
            {
                customTransform = Transformation.CreateTranslation(movement);
                data.RenderContext.MultMatrixModelView(customTransform);
            }
        }

        public override bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            if (customTransform == null) return true;
            try
            {
                // The centre is translated like the drawing, so culling follows the moved block.
                // An exception is treated as visible.
                return base.IsInFrustum(data, customTransform * center, radius);
            }
            catch (Exception)
            {
                return true;
            }
        }

        public void MoveTo(double value)
        {
            currentValue = value;
            movement = GetMovement(value);
            targetValue = currentValue;
        }

        /// <summary>
        /// Example: table1 (3,4) with length 5, table2 (0,10), value 8. Then v1 = 5 and v2 = 3,
        /// giving (3,4) + (0,3) = (3,7). A negative value stays on the first leg and moves backward
        /// along it.
        /// </summary>
        public Vector3D GetMovement(double value)
        {
            var l1 = table1.Length;
            var v1 = Math.Min(value, l1);
            var v2 = Math.Max(0, value - l1);
            var v = table1.Normalize() * v1 + table2.Normalize() * v2;

            if (IsPlaneXZ)
                return new Vector3D(v.X, 0, v.Y);
            else
                return new Vector3D(v.X, v.Y, 0);
        }

        /// <summary>
        /// Only the goal changes here. Animate covers the distance at 2 units per frame.
        /// </summary>
        public void SetTarget(double value)
        {
            this.targetValue = value;
        }
    }
}
