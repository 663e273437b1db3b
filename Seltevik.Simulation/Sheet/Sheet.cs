/*
 * Simulates a sheet being bent as an ordered list of segments, straight bars and arcs, whose
 * Eyeshot entities are moved, rotated and regenerated in place. LoadIndex marks the segment that
 * reports IsBendPos after MoveTo or FlipSheet. BendUp and BendDown need it: on the first call they
 * split the bar there into bar, arc and bar, and on later calls they bend that arc and carry every
 * later segment with it. Segments before LoadIndex count as inside and those after it as outside
 * for the position, hull and collision queries. Entity changes are announced through
 * SheetEntitiesChanged so listeners can add or drop them.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using global::Seltevik.Core.Util;
using System.Collections.Generic;
using Point2D = devDept.Geometry.Point2D;
using Vector2D = Seltevik.Core.Util.Vector2D;
using ICurve = devDept.Eyeshot.Entities.ICurve;


namespace Seltevik.Simulation.Sheet
{
    /// <summary>
    /// Clone depends on this attribute, because BinaryFormatter refuses to serialize types that
    /// lack it.
    /// </summary>
    [Serializable()]
    public class Sheet : ICloneable
    {
        public double Width { get; private set; }
        public double Thickness { get; private set; }
        /// <summary>
        /// Index into Segments of the segment at the bend position, or -1 when there is none. Both
        /// bend methods return immediately while it is -1.
        /// </summary>
        public int LoadIndex { get; private set; }
        /// <summary>
        /// X offset last applied by MoveTo. MoveTo moves by the difference to this value, and
        /// SetBendPos passes it to the first bar.
        /// </summary>
        private double _position;
        /// <summary>
        /// Ordered along the sheet. FlipSheet reverses it, and the bend methods insert new segments
        /// right after LoadIndex.
        /// </summary>
        public List<SheetSegment> Segments { get; private set; }

        /// <summary>
        /// NonSerialized, so the handlers are not written by Clone, and a cloned sheet starts with
        /// no subscribers.
        /// </summary>
        [field:NonSerialized]
        public event EventHandler<SheetEntitiesChangedEventArgs> SheetEntitiesChanged;

        /// <summary>
        /// Callers pass true with entities that were created or regenerated and false with entities
        /// being taken away or about to be replaced, as around each arc Bend.
        /// </summary>
        protected void OnSheetEntitiesChanged(SheetEntitiesChangedEventArgs e)
        {
            if (SheetEntitiesChanged != null)
                SheetEntitiesChanged(this, e);
        }
        /// <summary>
        /// Leaves Segments null and LoadIndex at 0, unlike the other constructors.
        /// </summary>
        public Sheet() { }
        /// <summary>
        /// Erstellt ein neues Sheet
        /// </summary>
        public Sheet(double width, double thickness)
        {
            Width = width;
            Thickness = thickness;


            Segments = new List<SheetSegment>();
            Segments.Add(new SheetBar(Width, thickness));
            LoadIndex = -1;
            _position = 0;
        }


        /// <summary>
        /// Starts with zero width and no segments at all.
        /// </summary>
        public Sheet(double thickness) 
        {
            Width = 0;
            Thickness = thickness;

            Segments = new List<SheetSegment>();
            LoadIndex = -1;
            _position = 0;
        }

        /// <summary>
        /// Erstellt die Biegemarkierung im BaseSheet nach der Simulation
        /// </summary>
        /// <param name="bendPos">Array(4) aus Hoehe, XPos, Weite, Y-Abstand</param>
        public void SetBendPos(double[] bendPos)
        {
            // Only acts when the first segment is a bar; otherwise nothing is marked and no event
            // fires. The bar gets the current _position, so the mark is placed relative to where
            // MoveTo has moved the sheet, and its bend entity is announced as added.
            SheetBar sba0 = Segments[0] as SheetBar;
            if (sba0 != null)
            {
                sba0.AddBendPos(bendPos,_position);
                OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sba0.GetBendEntity(), true));
            }
        }

        /// <summary>
        /// Das Blech auf die andere Seite drehen (wegen Mess-Platzierung)
        /// </summary>
        public void FlipSheet()
        {
            // get width of the entire sheet
            // then round each segement to zero base
            // then reverse the list of segments
            // then move each segment by width of sheet

            // find the load-index and move sheet to zero position (from beam POV)
            double xmin = (from s in Segments select s.MinX()).Min();
            // Together with xmin this gives the X span over all segments; the mirror below maps
            // that span onto itself.
            double xmax = (from s in Segments select s.MaxX()).Max();
            for (int i = 0; i < Segments.Count;i++ )
            {
                foreach (var e in Segments[i].Entities)
                {
                    // Order is important
                    e.Rotate(Math.PI, Vector3D.AxisZ, Point3D.Origin);
                    // Rotating by π about Z sends (x, y) to (-x, -y), and adding xmin+xmax and
                    // Thickness mirrors the sheet within its own bounds. E.g. span 10..110,
                    // thickness 2: x=10 becomes -10, then 110; y=0 becomes 0, then 2.
                    e.Translate(xmax+xmin, Thickness, 0);
                    e.Regen(0.001);
                }
            }
            // After the mirror the segment order is reversed so the list follows the mirrored
            // geometry.
            Segments.Reverse();

            // LoadIndex becomes the last segment reporting IsBendPos, and that segment's out value
            // becomes a Y shift. If no segment reports it, LoadIndex keeps its old value and no
            // shift happens.
            double y = 0;
            for (int i = 0; i < Segments.Count; i++)
            {
                double dummy;
                if (Segments[i].IsBendPos(out dummy)) {
                    LoadIndex = i;
                    y = dummy;

                }
            }
            // A zero shift skips the second pass; otherwise every segment entity moves by y in Y.
            if (y != 0)
            {
                for (int i = 0; i < Segments.Count; i++)
                {
                    foreach (var e in Segments[i].Entities)
                    {
                        e.Translate(0, y, 0);
                        e.Regen(0.001);
                    }
                }
            }

        }

        /// <summary>
        /// Bewegt das gesamte Blech über den Messtaster hinweg, alle Achsen der Blechverstellung müssen nachvollzogen werden
        /// </summary>
        /// <param name="position">Bewegungsdistanz in mm</param>
        public void MoveTo(double position)
        {
            // Cleared first, so it ends at the last segment reporting IsBendPos at the new place,
            // or stays -1.
            LoadIndex = -1;
            // Moves by the difference to the last position, so calls are absolute. From 100 to 150
            // shifts everything +50 in X, and MoveTo(100) afterwards shifts it back by -50.
            Vector3D v = new Vector3D(position - _position, 0, 0);
            for (int i = 0; i < Segments.Count; i++)
            {
                double dummy;
                foreach (var e in Segments[i].Entities) {
                    e.Translate(v);
                    e.Regen(0.001);
                }
                if (Segments[i].IsBendPos(out dummy))
                    LoadIndex = i;

                // Dimension entities move with the sheet but are not regenerated.
                foreach (var e in Segments[i].Dim)
                {
                    e.Translate(v);
                }
            }
            _position = position;
            
            double len = 0;
            for (int i = 0; i < Segments.Count; i++)
                len += Segments[i].Length;
        }

        /// <summary>
        /// Ausrechnet die Breite des Blechs.
        /// </summary>
        /// <returns>Länge in mm</returns>
        public double GetWidth()
        {
            double w = 0;

            return w;
        }

        private SheetBar GetBendBar()
        {
            return null;
        }


        /// <summary>
        /// Biegt das Blech nach oben um einen bestimmten Winkel
        /// </summary>
        /// <param name="angle">Winkel in Grad</param>
        /// <param name="radius">Radius am Keulenende in mm</param>
        public void BendUp(double angle, double radius)
        {
            // Nothing can be bent until MoveTo or FlipSheet has found a bend position.
            if (LoadIndex == -1)
                return;
            if (Segments[LoadIndex] is SheetBar) {

                // First call at a bar: Split yields a new segment that is inserted after this bar.
                // RemoveBendLine takes the bend mark off the bar, and any removed entities are
                // announced as gone.
                SheetSegment bar = ((SheetBar)Segments[LoadIndex]).Split();
                Entity[] remove = ((SheetBar)Segments[LoadIndex]).RemoveBendLine();
                if (remove.Length > 0)
                    OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(remove, false));
            
                // Inserting both at LoadIndex+1 in this order leaves bar, arc, split segment.
                // LoadIndex then moves to the still unbent arc, so the next call takes the else
                // branch.
                Segments.Insert(LoadIndex + 1, bar);
                Segments.Insert(LoadIndex + 1, new SheetArc(Thickness,bar.OffsetY));
                LoadIndex = LoadIndex + 1;
                // Announces the inserted split segment; the arc's entities are announced when it
                // is first bent.
                OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(Segments[LoadIndex+1].Entities, true));
            } else
            {
                SheetArc sba = Segments[LoadIndex] as SheetArc;
                // Only a target angle smaller than the arc's current one is applied; otherwise the
                // call does nothing. a is the change in radians, e.g. current 0° and target -30°
                // give -π/6.
                if (angle < sba.Angle)
                {
                    double a = MathUtil.Deg2Rad(angle - sba.Angle);

                    OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sba.Entities, false));
                    sba.Bend(angle, radius);
                    OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sba.Entities, true));

                    // A following bar is adjusted to the bent arc through Reduce before anything
                    // is moved.
                    SheetBar bar = Segments[LoadIndex + 1] as SheetBar;
                    if (bar != null)
                        bar.Reduce(sba);

                    double a2 = 0;
                    if (Segments[LoadIndex + 1] is SheetCurve)
                        a2 = (Segments[LoadIndex + 1] as SheetCurve).Inner.AngleInRadians;

                    // Every segment after the arc rotates by the angle change about (0, radius +
                    // Thickness), so the rest of the sheet swings with the arc.
                    for (int i = LoadIndex + 1; i < Segments.Count; i++)
                    {
                        foreach (var e in Segments[i].Entities)
                        {
                            e.Rotate(a, Vector3D.AxisZ, new Point3D(0, radius+Thickness,0));
                            e.Regen(0.001);
                        }
                    }

                    // The follower's GetMoveDir then supplies the X/Y shift applied to all later
                    // segments after the rotation. It stays the default vector when the follower
                    // is neither a bar nor a curve.
                    Vector2D idir = new Vector2D();
                    if (bar != null)
                        idir = bar.GetMoveDir(sba);
                    else if (Segments[LoadIndex + 1] is SheetCurve)
                        idir = (Segments[LoadIndex + 1] as SheetCurve).GetMoveDir(sba);
                    System.Diagnostics.Debug.WriteLine("BendUp v.x={0:0.00}, x.y={1:0.00}", idir.X, idir.Y);

                    for (int i = LoadIndex + 1; i < Segments.Count; i++)
                    {
                        foreach (var e in Segments[i].Entities)
                        {
                            e.Translate(new Vector3D(idir.X, idir.Y,0));
                            e.Regen(0.001);
                        }
                    }

                }


            }
        }

        /// <summary>
        /// Biegt das Blech nach unten um einen bestimmten Winkel
        /// </summary>
        /// <param name="angle">Winkel in Grad</param>
        /// <param name="radius">Radius am Keulenende in mm</param>
        public void BendDown(double angle, double radius)
        {
            // Same guard as BendUp.
            if (LoadIndex == -1)
                return;
            if (Segments[LoadIndex] is SheetBar)
            {
                // Same split as BendUp, but without RemoveBendLine and without a removal event.
                SheetSegment bar = ((SheetBar)Segments[LoadIndex]).Split();
                Segments.Insert(LoadIndex + 1, bar);
                Segments.Insert(LoadIndex + 1, new SheetArc(Thickness, bar.OffsetY));
                LoadIndex = LoadIndex + 1;
                OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(Segments[LoadIndex + 1].Entities, true));
            }
            else
            {
                SheetArc sba = Segments[LoadIndex] as SheetArc;
                OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sba.Entities, false));
                // No comparison with the current angle, so any target is applied. The rotation
                // below adds a2, the inner angle of a following SheetCurve (0 otherwise). E.g. a
                // change of +20° with a following curve of 0.1 rad turns later segments by about
                // 0.449 rad.
                double a = MathUtil.Deg2Rad(angle - sba.Angle);
                sba.Bend(angle, radius);
                OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sba.Entities, true));

                SheetBar bar = Segments[LoadIndex + 1] as SheetBar;
                if (bar != null)
                    bar.Reduce(sba);

                double a2 = 0;
                if (Segments[LoadIndex + 1] is SheetCurve)
                    a2 = (Segments[LoadIndex + 1] as SheetCurve).Inner.AngleInRadians;

                for (int i = LoadIndex + 1; i < Segments.Count; i++)
                {
                    foreach (var e in Segments[i].Entities)
                    {
                        e.Rotate(a + a2, Vector3D.AxisZ, new Point3D(0, radius + Thickness, 0));
                        e.Regen(0.001);
                    }
                }

                // As in BendUp, the follower decides the shift that is applied after the rotation.
                Vector2D idir = new Vector2D();
                if (bar != null)
                    idir = bar.GetMoveDir(sba);
                else if (Segments[LoadIndex + 1] is SheetCurve)
                    idir = (Segments[LoadIndex + 1] as SheetCurve).GetMoveDir(sba);
                System.Diagnostics.Debug.WriteLine("BendDown v.x={0:0.00}, x.y={1:0.00}", idir.X, idir.Y);
                for (int i = LoadIndex + 1; i < Segments.Count; i++)
                {
                    foreach (var e in Segments[i].Entities)
                    {
                        e.Translate(new Vector3D(idir.X, idir.Y, 0));
                        e.Regen(0.001);
                    }
                }
            }
        }

        /// <summary>
        /// Rotates the Sheet
        /// </summary>
        public void RotateSheet()
        {
            // Turning by π about the X axis maps y to -y. Adding Thickness then brings a sheet
            // spanning y 0..Thickness back onto that span; X is unchanged.
            for (int i = 0; i < Segments.Count; i++)
            {
                foreach (var e in Segments[i].Entities)
                {
                    // First rotate, then translate (translate does not depend on rotation-orientation)
                    e.Rotate(Math.PI, Vector3D.AxisX);
                    e.Translate(0, Thickness, 0);
                }
            }
        }

        /// <summary>
        /// Erstellt die Bemaßung des gesamten Blechs
        /// </summary>
        public void CreateMeasure()
        {
            // oa and prev hold the MeasureOffset of the two most recent arcs, older first. Each
            // bar receives both, so the first bar gets 0 and 0, and a bar after arcs A and B gets
            // A's and B's offsets.
            double oa = 0;
            double prev = 0;
            for (int i = 0; i < Segments.Count; i++)
            {
                if (Segments[i] is SheetArc)
                {
                    SheetArc sa = Segments[i] as SheetArc;
                    oa = prev;
                    prev = sa.MeasureOffset;
                }
                else if (Segments[i] is SheetBar)
                {
                    SheetBar sb = Segments[i] as SheetBar;
                    // The old dimension entities are announced as removed and the rebuilt ones as
                    // added.
                    OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sb.Dim, false));
                    sb.CreateMeasure(oa, prev);
                    OnSheetEntitiesChanged(new SheetEntitiesChangedEventArgs(sb.Dim, true));
                }
            }
        }

        /// <summary>
        /// Gibt die Position des Rades im Werkzeug zurueck, gemessen vom Punkt 0/0 des Bandes
        /// </summary>
        /// <returns>Position des Rades</returns>
        public double GetInsideYPos()
        {
            // Looks only at bars before LoadIndex and keeps the MaxY of largest magnitude with its
            // sign. E.g. values 3 and -7 give -7; with no bars or no bend position the result is
            // 0.
            int bendIdx = LoadIndex;
            if (bendIdx >= 0)
            {
                double yMax = 0;
                for (int i = 0; i < bendIdx; i++)
                {
                    SheetBar bar = Segments[i] as SheetBar;
                    if (bar != null)
                    {
                        double maxX = bar.MaxY();
                        if (Math.Abs(maxX) > Math.Abs(yMax))
                            yMax = maxX;
                    }

                }
                return yMax;
            }
            else
                return 0;
        }
        public double GetInsideXPos()
        {
            // Largest MaxX2 among bars before LoadIndex, never below 0; returns 0 when no bend
            // position is set.
            int bendIdx = LoadIndex;
            if (bendIdx >= 0)
            {
                double xMax = 0;
                for (int i = 0; i < bendIdx; i++)
                {
                    SheetBar bar = Segments[i] as SheetBar;
                    if (bar != null)
                    {
                        double maxX = bar.MaxX2();
                        if (maxX > xMax)
                            xMax = maxX;
                    }

                }
                return xMax;
            }
            else
                return 0;
        }

        public double GetOutsideY()
        {
            // Looks at the segment after LoadIndex, stepping back to LoadIndex when that segment
            // is an arc. With LoadIndex -1 the first segment is used. Returns GetBiggestY for a
            // bar, 0 otherwise, and double.MaxValue when LoadIndex is the last segment.
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0 && bendIdx < Segments.Count)
            {
                if (Segments[bendIdx] is SheetArc)
                    bendIdx--;
                SheetBar sb = Segments[bendIdx] as SheetBar;
                if (sb != null)
                    return sb.GetBiggestY();
                return 0;

            }

            return double.MaxValue;
        }


        /// <summary>
        /// Gibt die Position des Bandes auf der Auflage im Werkzeug zurueck, gemessen vom Punkt 0/0 des Bandes
        /// </summary>
        /// <returns>Position des Bandes</returns>
        public double GetOutsideXPos()
        {
            // Starts at the segment after LoadIndex, or at LoadIndex itself when the next one is
            // an arc. Returns the largest MaxX over the bars from there on, never below 0.
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0)
            {
                if (bendIdx < Segments.Count && Segments[bendIdx] is SheetArc)
                    bendIdx--;
                double xMax = 0;
                for (int i = bendIdx; i < Segments.Count; i++)
                {
                    SheetBar bar = Segments[i] as SheetBar;
                    if (bar != null)
                    {
                        double maxX = bar.MaxX();
                        if (maxX > xMax)
                            xMax = maxX;
                    }

                }
                return xMax;
            }

            return double.MaxValue;
        }

        /// <summary>
        /// Same walk as GetOutsideXPos, but takes each bar's MaxX2.
        /// </summary>
        public double GetOutsideXPos2()
        {
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0)
            {
                if (bendIdx < Segments.Count && Segments[bendIdx] is SheetArc)
                    bendIdx--;
                double xMax = 0;
                for (int i = bendIdx; i < Segments.Count; i++)
                {
                    SheetBar bar = Segments[i] as SheetBar;
                    if (bar != null)
                    {
                        double maxX = bar.MaxX2();
                        if (maxX > xMax)
                            xMax = maxX;
                    }

                }
                return xMax;
            }

            return double.MaxValue;
        }

        /// <summary>
        /// Same start index and walk as GetOutsideXPos2, taking the largest MaxX2.
        /// </summary>
        public double GetOutsideX()
        {
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0)
            {
                if (bendIdx < Segments.Count && Segments[bendIdx] is SheetArc)
                    bendIdx--;
                double xMax = 0;
                for (int i = bendIdx; i < Segments.Count; i++)
                {
                    SheetBar bar = Segments[i] as SheetBar;
                    if (bar != null)
                    {
                        double maxX = bar.MaxX2();
                        if (maxX > xMax)
                            xMax = maxX;
                    }

                }
                return xMax;
            }

            return double.MaxValue;
        }

        // Winkel im Sheet nach dem aktuellem Biegelauf suchen , welcher bereits gebogen wurde
        public double GetOutsidePrevAngle()
        {
            // Returns the Angle of the first arc after LoadIndex, or 0 when no arc follows.
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0)
            {
                double xMax = 0.0;
                for (int i = bendIdx; i < Segments.Count; i++)
                {
                    SheetArc sa = Segments[i] as SheetArc;
                    if (sa != null)
                    {
                        return (sa.Angle);                        
                    }
                }
                return xMax;
            }

            return 0;
        }


        public bool IntersectsWith(ICurve curve)
        {
            // True as soon as any segment after LoadIndex reports an intersection; segments up to
            // LoadIndex are never tested.
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0)
            {
                for (int i = bendIdx; i < Segments.Count; i++)
                {
                    if (Segments[i].IntersectsWith(curve))
                        return true;
                }
            }
            return false;
        }






        /// <summary>
        /// Gibt die Umrandungspunkte des Blechs nach dem Handlungspunkt zurueck
        /// </summary>
        /// <returns>Umrandungspunkte</returns>
        public LinearPath GetOutsideHull()
        {
            // Convex hull over every point of the segments after LoadIndex.
            List<Point2D> points = GetOutsidePoints();

            return Utility.ConvexHull2D(points);
        }

        public List<Point2D> GetOutsidePoints()
        {
            List<Point2D> points = new List<Point2D>();
            // Gathers GetPoints of each segment after LoadIndex; the list is empty when LoadIndex
            // is the last segment.
            int bendIdx = LoadIndex + 1;
            if (bendIdx >= 0)
            {
                for (int i = bendIdx; i < Segments.Count; i++)
                {

                    points.AddRange(Segments[i].GetPoints());
                }
            }
            return points;
        }

        public double GetOutsideMaxY()
        {
            // LINQ Max throws InvalidOperationException when no segment follows LoadIndex and the
            // list is empty.
            List<Point2D> points = GetOutsidePoints();

            return points.Max(l => l.Y);
        }

        public List<Point2D> GetInsidePoints()
        {
            List<Point2D> points = new List<Point2D>();
            // Stops two short of LoadIndex. With LoadIndex 3 only segments 0 and 1 contribute, and
            // a LoadIndex below 2 yields an empty list.
            int bendIdx = LoadIndex - 1;
            if (bendIdx >= 0)
            {
                for (int i = 0; i < bendIdx; i++)
                {
                    points.AddRange(Segments[i].GetPoints());
                }
            }
            return points;
        }

        /// <summary>
        /// Entfernung ermitteln, wie tief das Werkzeug im Blech steckt (Fingerposition)
        /// </summary>
        /// <returns></returns>
        public double GetFingerPos()
        {
            // Returns -1 when there are no inside points.
            List<Point2D> points = GetInsidePoints();
            if (points.Count > 0)
            {
                // X-Wert der Blechsegmentoberkante
                // Da die Blechsegmentoberkante als unsichtbarer Arc angelegt wird, kann die Kreismitte als tiefst liegender Punkt übernommen werden.
                // Beim unsichtbaren Arc ist Y 0 
                double maxX = points.Where(l => l.Y > Thickness || l.Y < 0).Min(l => l.X);

                // Y des tiefsten Punktes
                double maxY = points.Min(l => l.Y);
                // maxY and maxY2 give the Y extent of the inside points. Note that the Min over
                // the filtered points above throws if every point lies within 0..Thickness.
                double maxY2 = points.Max(l => l.Y);

                // Y-Achse Offset
                double offsetY = Math.Max(Math.Abs(maxY),Math.Abs(maxY2));

                // X-Achse Offset
                // 3mm für Werte <3
                // 15mm für Werte 3 - 15
                // Die Werkzeuge für 1,2/3/4mm sind recht unterschiedlich hinsichtlich Biegeradius
                // und Abstand Fingerkante zu Wickelende.
                // Die Tabelle ergibt deshalb je nach zu biegender Dicke einen unterschiedlich großen Offset
                // Bei der Vorschau im DrawArea wird der Offset-Wert durch -15 korrigiert
                int offsetX = 5;
                // The thresholds are exclusive: offsetY 3 keeps 5, 3.1 gives 24, and 15.1 gives
                // 70.
                if (offsetY >  3) offsetX = 24;
                if (offsetY > 15) offsetX = 70;

                double maxX2 = points.Max(l => l.X);

                // Gap between the smallest X outside 0..Thickness and the largest X overall, plus
                // offsetX, capped at 95. E.g. maxX 20, maxX2 80 and Y from -10 to 2: offsetY 10,
                // offsetX 24, f = 60 + 24 = 84.
                double f = (Math.Abs(maxX - maxX2)) + offsetX;
                if (f > 95) f = 95;
                return f;
            }
            else
                return -1;
        }



        public object Clone()
        {
            // Deep copy: the whole object graph is serialized into memory and read back, so
            // segments and entities become new instances. Serialize throws if anything reachable
            // is not serializable.
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, this);
                // Rewinds the stream so Deserialize reads from the start.
                ms.Position = 0;
                return (formatter.Deserialize(ms));
            }
        }

    }
}
