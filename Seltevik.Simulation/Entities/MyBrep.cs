/*
 * Brep subclass that passes all three of its constructors straight to the base and replaces edge
 * drawing with an empty method.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System.Runtime.Serialization;

namespace Seltevik.Simulation.Entities
{
    public class MyBrep : Brep
    {
        #region Constructors
        public MyBrep(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
        public MyBrep(Point3D[] vertices, Edge[] edges, Face[] faces, Face[][] inners = null, double tolerance = 0.001): base(vertices, edges, faces, inners, tolerance) { }
        public MyBrep(Brep another, bool keepTessellation = false) : base(another,keepTessellation) { }

        #endregion

        /// <summary>
        /// Intentionally empty: the base class's edge rendering is skipped for this shape.
        /// </summary>
        protected override void DrawEdges(DrawParams data)
        {
        }
    }
}
