/*
 * Base for one piece of a sheet profile. Its geometry and dimension entities are kept in two
 * string-keyed dictionaries. It exposes list copies of those entities, x-extents taken from the
 * entities' bounding boxes, a curve-intersection test, and a flat list of key points. Subclasses
 * can override the bend-position test and the extent methods. Clone copies only the object shell,
 * so a clone shares both dictionaries and every entity with the original.
 */
using Seltevik.Core.Data;
using Seltevik.Core.Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seltevik.Core.Data.profex;
using devDept.Eyeshot;

namespace Seltevik.Simulation.Sheet
{
    [System.Serializable]
    public class SheetSegment : System.ICloneable
    {
        protected Dictionary<string, Entity> _entities;
        protected Dictionary<string, Entity> _dim;
        public double Length { get; protected set; }
        public double Thickness { get; protected set; }
        public double OffsetY { get; protected set; }

        /// <summary>
        /// A new list is built on each access, so enumerating it cannot alter the dictionary, but
        /// the entity objects themselves are shared.
        /// </summary>
        public IEnumerable<Entity> Entities { get => _entities.Values.ToList(); }
        public IEnumerable<Entity> Dim { get => _dim.Values.ToList(); }

        public SheetSegment()
        {
            _entities = new Dictionary<string, Entity>();
            _dim = new Dictionary<string, Entity>();
        }

        /// <summary>
        /// The default section reports no bend position and an offset of 0. Subclasses override
        /// this.
        /// </summary>
        public virtual bool IsBendPos(out double offset)
        {
            offset = 0;
            return false;
        }

        /// <summary>
        /// Uses the x of each bounding-box corner viewed as a 2D point. With no entities, LINQ's
        /// Min or Max throws.
        /// </summary>
        public virtual double MinX() => _entities.Select(e => ((Point2D)e.Value.BoxMin).X).Min();

        public virtual double MaxX() => _entities.Select(e => ((Point2D)e.Value.BoxMax).X).Max();
        /// <summary>
        /// Computed the same way as MaxX here. It is virtual so a subclass can return something
        /// different.
        /// </summary>
        public virtual double MaxX2() => _entities.Select(e => ((Point2D)e.Value.BoxMax).X).Max();
        public virtual bool IntersectsWith(ICurve curve)
        {
            foreach (var e in Entities)
            {
                if (e is ICurve ce)
                {
                    // Entities that are not curves are skipped. The first non-empty intersection
                    // returns true without checking the rest.
                    var p = ce.IntersectWith(curve);
                    if (p != null && p.Length > 0) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Lines contribute their start and end, and arcs add their midpoint as well. Other entity
        /// types add nothing. Points shared by neighbouring curves appear more than once.
        /// </summary>
        public Point2D[] GetPoints()
        {
            var points = new List<Point2D>();
            foreach (var e in Entities)
            {
                if (e is Line)
                {
                    var l = e as Line;
                    points.Add(l.StartPoint);
                    points.Add(l.EndPoint);
                }
                if (e is Arc)
                {
                    var arc = e as Arc;
                    points.Add(arc.StartPoint);
                    points.Add(arc.EndPoint);
                    points.Add(arc.MidPoint);
                }
            }
            return points.ToArray();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Static, so one counter is shared by every instance of this class and its subclasses.
        /// </summary>
        protected static int id = 1;
    }

}
