/*
 * Models a bent sheet profile as an ordered chain of edges, each with a length, joined by angles
 * stored in a dictionary keyed by the two edge identifiers, plus a list of bend steps. AddEdge
 * grows the chain at either end, and every edit calls Touch or sets the layout flag, which marks
 * the geometry as stale. Regen then walks the chain from the drawing angle and offset, stores the
 * start, end and direction on each edge, and grows the bounding box. ToSequence replays the bend
 * steps on clones, starting from a flat copy, and yields one profile per stage. Save and Load pass
 * it through XmlSerializer, which calls ReadXml and WriteXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;


using Seltevik.Core.Util;
using System.Diagnostics;

namespace Seltevik.Core.Data
{
    [Serializable]
    public class BasicProfile : IXmlSerializable
    {
        /// <summary>
        /// Time of the last Touch; written as the LastChange attribute and restored by ReadXml.
        /// </summary>
        protected DateTime _lastChanged;
        /// <summary>
        /// Set by Touch and cleared by WriteXml, and also by ReadXml when the stored LastChange
        /// parses.
        /// </summary>
        protected bool _unsafedChanges;
        /// <summary>
        /// Edges in drawing order. The int edge indexes used in this class are positions in this
        /// list, while the Identifier of each edge stays fixed once assigned.
        /// </summary>
        protected List<BasicProfileEdge> _edges;
        /// <summary>
        /// Angle between two neighbouring edges, keyed by their identifiers as "(first,second)",
        /// e.g. "(a,b)". The value is the turn in degrees added to the direction of the first edge
        /// to get the direction of the second.
        /// </summary>
        protected Dictionary<string, BasicProfileAngle> _angles;
        /// <summary>
        /// Bend steps, sorted by Step before saving and in ToSequence. Each step holds its own
        /// angle object, so its value can differ from the one in _angles, as with the 135-degree
        /// pre-bend step.
        /// </summary>
        protected List<BendOrder> _bendOrder;
        /// <summary>
        /// Absolute direction in degrees of the first edge in the list; every other edge direction
        /// follows from it by adding angles.
        /// </summary>
        private double _drawingAngle;
        private RectD _boundingBox;
        protected double DrawingAngle
        {
            get
            {
                return _drawingAngle;
            }
            set
            {
                _drawingAngle = value;
                Touch();
            }
        }
        /// <summary>
        /// Which end AddEdge extends: End appends after the last edge, Begin inserts before the
        /// first.
        /// </summary>
        public BasicProfileEndpoint CurrentEndPoint { get; set; }

        public int NumberOfEdges
        {
            get
            {
                return _edges.Count;
            }
        }
        public string Name { get; set; }

        /// <summary>
        /// Cleared at the start of each Regen and grown over every edge it lays out, so it is only
        /// current after a Regen.
        /// </summary>
        public RectD BoundingBox
        {
            get
            {
                return _boundingBox;
            }
        }

        public BasicProfile()
        {
            _drawingAngle = 0;
            CurrentEndPoint = BasicProfileEndpoint.End;
            _edges = new List<BasicProfileEdge>();
            _angles = new Dictionary<string, BasicProfileAngle>();
            _bendOrder = new List<BendOrder>();
            _boundingBox = new RectD(0, 0);
            Touch();
        }
        public void AddEdge(double length, double angle)
        {
            AddEdge(length, angle, 0);
        }
        /// <summary>
        /// The new edge gets the next identifier by count (a, b ... z, aa ...) whichever end it
        /// joins, so identifiers do not follow list order after insertions at the beginning.
        /// </summary>
        public void AddEdge(double length, double angle, uint bendingOrder)
        { 
            string idE2 = GetEdgeId((uint)_edges.Count);

            // For the first edge the angle is its absolute direction rather than a turn, and no
            // angle entry is made.
            if (_edges.Count == 0)
            {
                
                DrawingAngle = angle;
                _edges.Add(new BasicProfileEdge(length) { Identifier = idE2 });
            }
            else
            {
                if (CurrentEndPoint == BasicProfileEndpoint.End)
                {
                    _edges.Add(new BasicProfileEdge(length) { Identifier = idE2 });
                    // After appending, the angle links the former last edge and the new one, e.g.
                    // edges a,b plus the new c give "(b,c)".
                    string idA = GetAngleId(_edges.Count - 2, _edges.Count - 1);
                    BasicProfileAngle a = new BasicProfileAngle(angle) { Identifier = idA };
                    _angles.Add(idA, a);
                }
                else
                {
                    // Inserting at the front: with [a,b] the new edge is "c" at index 0, so the
                    // angle key is "(c,a)".
                    _edges.Insert(0, new BasicProfileEdge(length) { Identifier = idE2 });
                    string idA = GetAngleId(0, 1);
                    BasicProfileAngle a = new BasicProfileAngle(angle) { Identifier = idA };
                    _angles.Add(idA, a);
                    // Turning the start direction back by the angle keeps the earlier edges where
                    // they were. With DrawingAngle 0 and angle 90, the new first edge runs at -90,
                    // and the turn of 90 brings the next edge back to 0.
                    DrawingAngle -= angle;                  
                }
            }
            Touch();
        }
        /// <summary>
        /// Records a bend step for the angle between the edges at these list indexes, using a new
        /// angle object with the same key and the given value. Nothing is added when no such angle
        /// exists.
        /// </summary>
        public void AddBendingOrder(uint bendingOrder, int edge1, int edge2, double angle)
        {
            string id = GetAngleId(edge1, edge2);
            if (_angles.ContainsKey(id))
            {
                BasicProfileAngle a = new BasicProfileAngle(angle) { Identifier = id };
                _bendOrder.Add(new BendOrder(bendingOrder, a));
            }
        }

        /// <summary>
        /// Angles beyond 135 degrees either way are split into a pre-bend of ±135, followed by the
        /// full angle at the next step number. For example, 170 at step 2 gives 135 at step 2 and
        /// 170 at step 3, while -150 gives -135 then -150.
        /// </summary>
        public void AddBendingOrder(uint bendingOrder, int edge1, int edge2)
        {
            string id = GetAngleId(edge1, edge2);
            if (_angles.ContainsKey(id))
            {
                double val = _angles[id].Value;
                if (Math.Abs(val) > 135)
                {
                    AddBendingOrder(bendingOrder, edge1, edge2, 135 * Math.Sign(val));
                    bendingOrder++;
                }
                AddBendingOrder(bendingOrder, edge1, edge2, val);
            }
        }
        /// <summary>
        /// The step number is the count of steps already recorded, e.g. 2 when two exist; a split
        /// angle then takes steps 2 and 3.
        /// </summary>
        public void AddBendingOrder(int edge1, int edge2)
        {
            uint bendingOrder = (uint)_bendOrder.Count;
            AddBendingOrder(bendingOrder, edge1, edge2);
        }
        public BasicProfileEndpoint ToggleEndpoint()
        {
            if (CurrentEndPoint == BasicProfileEndpoint.End)
                CurrentEndPoint = BasicProfileEndpoint.Begin;
            else
                CurrentEndPoint = BasicProfileEndpoint.End;
            return CurrentEndPoint;
        }
        public static void Save(string filename, BasicProfile p)
        {

            // Sorting by Step here reorders the list in the profile passed in, not only in the
            // file.
            p._bendOrder.Sort(delegate (BendOrder Pos1, BendOrder Pos2) { return Pos1.Step.CompareTo(Pos2.Step); });

            XmlSerializer serializer = new XmlSerializer(typeof(BasicProfile));

            StreamWriter writer = new StreamWriter(filename);
            serializer.Serialize(writer, p);
            writer.Close();
        }
        /// <summary>
        /// Returns null on any failure while opening or deserializing, such as a missing file or
        /// malformed XML, instead of throwing.
        /// </summary>
        public static BasicProfile Load(string filename)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BasicProfile));
                using (StreamReader sr = new StreamReader(filename))
                {
                    return (BasicProfile)serializer.Deserialize(sr);
                }
            }
            catch
            {
                return null;
            }
        }
                
        /// <summary>
        /// Set by Touch, SetAngle, Offset and ReverseEdges. Regen does its work only while this is
        /// true and clears it after a complete pass.
        /// </summary>
        private bool _regen = true;
        /// <summary>
        /// Lays out the edges head to tail from the offset point: the first edge runs at
        /// DrawingAngle, and each next edge turns by the angle between it and its predecessor. With
        /// DrawingAngle 0, a=10, b=5 and (a,b)=90, edge a goes from (0,0) to (10,0); the direction
        /// then becomes 90 and b ends at about (10,5). Results are stored as EdgeData on each edge
        /// and in the bounding box, not returned.
        /// </summary>
        public void Regen()
        {
            if (!_regen) return;
                        
            _regen = true;
            
            List<PointD> lstPoints = new List<PointD>();
            _boundingBox.Clear();
            
            // With no edges the box stays cleared and the flag stays set.
            if (_edges.Count == 0) return;
            double angle = DrawingAngle;
            double x = _offsetX;
            double y = _offsetY;

            lstPoints.Add(new PointD(x, y));
            EdgeData data = new EdgeData();
            data._p1 = new PointD(x, y);
            data.angle = angle;
            double dx = _edges[0].Value * Math.Cos(MathUtil.Deg2Rad(DrawingAngle));
            double dy = _edges[0].Value * Math.Sin(MathUtil.Deg2Rad(DrawingAngle));
            x += dx;
            y += dy;

            lstPoints.Add(new PointD(x, y));
            data._p2 = new PointD(x, y);
            _edges[0].SetEdgeData(data);
            _boundingBox.IncludeEdgeData(data);

            for (int i = 1; i < _edges.Count; i++)
            {
                string idAngle = GetAngleId(i - 1, i);
                // Looks the pair up by edge identifiers in both orders, so it is found whichever
                // list order produced its key.
                BasicProfileAngle distAngle = GetAngle(_edges[i - 1], _edges[i]);
                if (distAngle != null)
                {
                    data = new EdgeData();
                    data._p1 = new PointD(x, y);

                    double length = _edges[i].Value;
                    angle = angle + distAngle.Value;
                    data.angle = angle;
                    dx = length * Math.Cos(MathUtil.Deg2Rad(angle));
                    dy = length * Math.Sin(MathUtil.Deg2Rad(angle));
                    x += dx;
                    y += dy;

                    data._p2 = new PointD(x, y);

                    _boundingBox.IncludeEdgeData(data);
                    _edges[i].SetEdgeData(data);
                }
                else
                {
                    // A missing angle between neighbours aborts the layout; edges already placed
                    // keep their new data, and the flag is not cleared.
                    throw new Exception("Incomplete profile data");
                }
            }

            _regen = false;
        }
        /// <summary>
        /// Returns the start of every edge plus the end of the last one, so n edges give n+1 points
        /// and an empty profile gives an empty array.
        /// </summary>
        public PointD[] ToPointArray()
        {
            List<PointD> lstPoints = new List<PointD>();
            Regen();
            for (int i = 0; i < _edges.Count; i++)
            {
                lstPoints.Add(_edges[i].P1);                
            }
            if (_edges.Count > 0)
                lstPoints.Add(_edges[_edges.Count - 1].P2);
            return lstPoints.ToArray();
        }

        /// <summary>
        /// Start point used by Regen. Clone does not copy it, so clones start at the origin.
        /// </summary>
        private double _offsetX = 0;
        private double _offsetY = 0;
        /// <summary>
        /// Replaces the previous offset rather than adding to it: Offset(1,1) then Offset(2,2) puts
        /// the first point at (2,2). The layout is recomputed at once.
        /// </summary>
        public void Offset(double dx, double dy)
        {
            _regen = true;
            _offsetX = dx;
            _offsetY = dy;
            Regen();
            
        }
        /// <summary>
        /// Computes the same chain of points as Regen, but always from the origin and without
        /// storing edge data. The bounding box gets only the end points, not (0,0). A pair without
        /// an angle is skipped and its end point left out. Needs at least one edge, because the
        /// first is read unconditionally.
        /// </summary>
        public PointD[] ToPointArray2()
        {
            List<PointD> lstPoints = new List<PointD>();
            _boundingBox.Clear();
            double x = 0;
            double y = 0;

            lstPoints.Add(new PointD(x, y));
            double angle = DrawingAngle;
            double dx = _edges[0].Value * Math.Cos(MathUtil.Deg2Rad(DrawingAngle));
            double dy = _edges[0].Value * Math.Sin(MathUtil.Deg2Rad(DrawingAngle));
            x += dx;
            y += dy;

            lstPoints.Add(new PointD(x, y));
            _boundingBox.IncludePoint(lstPoints[lstPoints.Count - 1]);

            for (int i = 1; i < _edges.Count; i++)
            {
                string idAngle = GetAngleId(i - 1, i);
                BasicProfileAngle distAngle = GetAngle(_edges[i - 1], _edges[i]);
                if (distAngle != null)
                {
                    double length = _edges[i].Value;
                    angle = angle + distAngle.Value;
                    dx = length * Math.Cos(MathUtil.Deg2Rad(angle));
                    dy = length * Math.Sin(MathUtil.Deg2Rad(angle));
                    x += dx;
                    y += dy;

                    lstPoints.Add(new PointD(x, y));
                    _boundingBox.IncludePoint(lstPoints[lstPoints.Count - 1]);
                }
                else
                {
                }
            }
            return lstPoints.ToArray();
        }
        /// <summary>
        /// Builds only the key with the lower list index first, so it finds the entry only when the
        /// key follows the current list order.
        /// </summary>
        public BasicProfileAngle GetAngle(int edge1, int edge2)
        {
            string id = GetAngleId(edge1, edge2);
            if (_angles.ContainsKey(id)) return _angles[id];
            else return null;
        }
        /// <summary>
        /// Builds the bending stages from a copy with every angle set to 0, that is, the flat
        /// sheet. For each step in Step order it adds the profile before that bend, placed so the
        /// bend point sits at the origin and the adjacent edge is horizontal, then applies the
        /// step's angle to a fresh copy. With withFinishStep the state just after each bend is
        /// added too, so two steps give four profiles instead of two. Returns null if a step names
        /// an angle this profile lacks.
        /// </summary>
        public BasicProfile[] ToSequence(bool withFinishStep = false)
        {
            List<BasicProfile> sequence = new List<BasicProfile>();
            BasicProfile ClonedProfile = Clone();
            ClonedProfile.SetAllAngles(0);
            ClonedProfile.DrawingAngle = 0;
            ClonedProfile.Regen();
            // Sorts this profile's own list in place.
            _bendOrder.Sort(delegate (BendOrder Pos1, BendOrder Pos2) { return Pos1.Step.CompareTo(Pos2.Step); });

            for (int i = 0; i < _bendOrder.Count; i++)
            {
                if (!_angles.ContainsKey(_bendOrder[i].Angle.Identifier))
                {
                    System.Diagnostics.Debug.WriteLine("Angle not available in bendorder");
                    return null;
                }
                // Turns the working copy by 180 degrees; Clone carries the rotation into later
                // copies.
                if (_bendOrder[i].Rotate)
                    ClonedProfile.Rotate(180);

                int edgeNbr;

                // With Rotate the bend is taken at the end of the first edge named in the key,
                // otherwise at the start of the second, so the bend vertex is the reference point
                // either way. The index comes from this profile's list, whose order the copies
                // keep.
                if (_bendOrder[i].Rotate)
                    edgeNbr = GetEdgeNbr(_bendOrder[i].Angle.Edge1());
                else
                    edgeNbr = GetEdgeNbr(_bendOrder[i].Angle.Edge2());

                BasicProfileEdge edge = ClonedProfile._edges[edgeNbr];
                // The % operator binds before -, so only the edge direction modulo 180 is
                // subtracted, which lays the edge horizontal. A direction of 250 gives 70 and
                // rotates the edge to 180; -30 gives -30, since C# keeps the sign, and rotates it
                // to 0.
                ClonedProfile.DrawingAngle = ClonedProfile.DrawingAngle - ClonedProfile.AngleOfEdge(edgeNbr) % 180;
                
                ClonedProfile.Regen();

                // The coordinates are read before Offset runs, so the chosen point moves to the
                // origin. They come from a layout at zero offset, because each working copy comes
                // from Clone.
                if (_bendOrder[i].Rotate)
                    ClonedProfile.Offset(-edge.P2.X, -edge.P2.Y);
                else
                    ClonedProfile.Offset(-edge.P1.X, -edge.P1.Y);

                sequence.Add(ClonedProfile);

                // Bending a new copy leaves the profile already stored in the sequence unchanged.
                ClonedProfile = ClonedProfile.Clone();
                System.Diagnostics.Debug.WriteLine(_bendOrder[i].Angle.Value);
                // Uses the value carried by the step, so a split angle is bent first to ±135 and
                // later, at its next step, to the full value.
                ClonedProfile.SetAngle(_bendOrder[i].Angle.Identifier, _bendOrder[i].Angle.Value);
                
                ClonedProfile.DrawingAngle = ClonedProfile.DrawingAngle - ClonedProfile.AngleOfEdge(edgeNbr) % 180;
                ClonedProfile.Regen();

                if (withFinishStep)
                {
                    edge = ClonedProfile._edges[edgeNbr];
                    // A separate copy keeps this offset out of the next step's working copy.
                    BasicProfile tmp = ClonedProfile.Clone();
                    if (_bendOrder[i].Rotate)
                        tmp.Offset(-edge.P2.X, -edge.P2.Y);
                    else
                        tmp.Offset(-edge.P1.X, -edge.P1.Y);
                    
                    sequence.Add(tmp);
                }

            }
            return sequence.ToArray();
        }
        /// <summary>
        /// Adds to the direction of the first edge, turning the whole chain about its start point.
        /// </summary>
        public void Rotate(double angle)
        {
            DrawingAngle += angle;
            Touch();
        }
        /// <summary>
        /// Mirrors the chain: a direction θ becomes 180-θ and each turn is negated, e.g.
        /// DrawingAngle 30 becomes 150.
        /// </summary>
        public void Mirrow()
        {
            DrawingAngle = - DrawingAngle + 180d;
            foreach (BasicProfileAngle a in _angles.Values)
            {
                a.SetAngle(-a.Value);
            }
            Touch();

        }

        /// <summary>
        /// Recomputes the layout if it is stale, then returns the absolute direction in degrees of
        /// the edge at this list index.
        /// </summary>
        public double AngleOfEdge(int idx)
        {
            Regen();
            return _edges[idx].Angle;
        }
        /// <summary>
        /// Copies the edges without their computed points and makes new angle objects with the same
        /// keys and values, so changing the copy's angles leaves this profile alone. Bend steps,
        /// name, end point and offset are not copied.
        /// </summary>
        protected BasicProfile Clone()
        {
            BasicProfile copy = new BasicProfile();
            for (int i = 0; i < _edges.Count; i++)
            {
                copy._edges.Add((BasicProfileEdge)_edges[i].Clone());
            }
            foreach(KeyValuePair<string, BasicProfileAngle> angle in _angles)
            {
                BasicProfileAngle newAngle = new BasicProfileAngle(angle.Value.Value);
                newAngle.Identifier = angle.Value.Identifier;
                copy._angles.Add(angle.Key, newAngle);
            }
            copy.DrawingAngle = DrawingAngle;
            return copy;
        }
        /// <summary>
        /// Does not flag a new layout itself; in ToSequence, the DrawingAngle assignment that
        /// follows does.
        /// </summary>
        protected void SetAllAngles(double value)
        {
            foreach (BasicProfileAngle a in _angles.Values)
            {
                a.SetAngle(value);
            }
        }
        /// <summary>
        /// An unknown key leaves the angles unchanged but still flags a new layout.
        /// </summary>
        protected void SetAngle(string id, double value)
        {
            if (_angles.ContainsKey(id))
                _angles[id].SetAngle(value);
            _regen = true;
        }
        /// <summary>
        /// Sum of all edge lengths, e.g. 10 and 5 give 15; 0 with no edges.
        /// </summary>
        protected virtual double GetSheetLength()
        {
            double length = 0;
            for (int i = 0; i < _edges.Count; i++)
            {
                length += _edges[i].Value;
            }
            return length;
        }
        /// <summary>
        /// Turns a zero-based count into a letter identifier: 0 gives "a", 25 "z", 26 "aa", 27
        /// "ab", 52 "ba".
        /// </summary>
        private string GetEdgeId(uint nbr){
            string id = "";
            
            uint n = nbr;
            while (n / 26 != 0)
            {
                uint l = (n / 26) - 1;
                char c = Convert.ToChar(97 + l);
                id = c.ToString();
                n = n / 26;
            }
            char cx = Convert.ToChar(97 + nbr % 26);
            id = $"{id}{cx}";
            return id;
        }
        /// <summary>
        /// Returns -1 when no edge has the identifier.
        /// </summary>
        private int GetEdgeNbr(string id)
        {
            return _edges.FindIndex(e => e.Identifier == id);
        }
        /// <summary>
        /// The lower list index always comes first, so (1,0) and (0,1) both give "(a,b)" for edges
        /// a and b. Both must be valid positions.
        /// </summary>
        private string GetAngleId(int edge1, int edge2)
        {
            if (edge1 > edge2)
            {
                int tmp = edge1;
                edge1 = edge2;
                edge2 = tmp;
            }
            return $"({_edges[edge1].Identifier},{_edges[edge2].Identifier})";
        }
        /// <summary>
        /// Tries "(edge1,edge2)" and then "(edge2,edge1)", so the pair is still found after
        /// ReverseEdges or an insertion at the front has made list order differ from the key.
        /// </summary>
        protected BasicProfileAngle GetAngle(BasicProfileEdge edge1, BasicProfileEdge edge2)
        {
            string cmp1 = $"({edge1.Identifier},{edge2.Identifier})";
            if (_angles.ContainsKey(cmp1)) return _angles[cmp1];
            else
            {
                string cmp2 = $"({edge2.Identifier},{edge1.Identifier})";
                if (_angles.ContainsKey(cmp2)) return _angles[cmp2];
                else return null;
            }
        }



        /// <summary>
        /// Reverses the list order and negates the start direction; angle entries stay under their
        /// existing keys.
        /// </summary>
        public void ReverseEdges()
        {
            DrawingAngle = -DrawingAngle;
            _edges.Reverse();
            _regen = true;
        }

        protected void Touch()
        {
            _regen = true;
            _unsafedChanges = true;
            _lastChanged = DateTime.Now;
        }
        #region "IXmlSerializable"
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Reads the header attributes, then walks every remaining node and loads elements by exact
        /// name: BasicProfileEdge, BasicProfileAngle and BendOrder. Container elements are passed
        /// over. A LastChange that fails to parse counts as an unsaved change through Touch.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
            CurrentEndPoint = (BasicProfileEndpoint)Enum.Parse(typeof(BasicProfileEndpoint), reader.GetAttribute("CurrentEndPoint"));
            // Set through the field so that loading does not call Touch.
            _drawingAngle = double.Parse(reader.GetAttribute("DrawingAngle"));
            _lastChanged = new DateTime();
            if (!DateTime.TryParse(reader.GetAttribute("LastChange"), out _lastChanged))
            {
                Touch();
            }
            else
                _unsafedChanges = false;
            
            while (reader.Read())
            {
                if (reader.Name == nameof(BasicProfileEdge))
                {

                    BasicProfileEdge e = new BasicProfileEdge();
                    e.ReadXml(reader);
                    _edges.Add(e);
                }
                else if (reader.Name == nameof(BasicProfileAngle))
                {
                    BasicProfileAngle a = new BasicProfileAngle();
                    a.ReadXml(reader);
                    _angles.Add(a.Identifier, a);
                }
                else if (reader.Name == nameof(BendOrder))
                {
                    BendOrder bo = new BendOrder();
                    // BendOrder consumes its own nested angle element, so that child is not also
                    // added to _angles.
                    bo.ReadXml(reader);
                    _bendOrder.Add(bo);
                }
            }
        }
        /// <summary>
        /// Writes the header as attributes, then Edges, Angles and BendOrderSteps containers
        /// holding one element per item named by its runtime type, then an empty ProfileProduction
        /// element. Writing counts as saving and clears the unsaved flag.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("CurrentEndPoint", CurrentEndPoint.ToString());
            writer.WriteAttributeString("DrawingAngle", _drawingAngle.ToString());
            writer.WriteAttributeString("LastChange", _lastChanged.ToString());
            
            writer.WriteStartElement("Edges");
            for (int i = 0; i < _edges.Count; i++)
            {
                writer.WriteStartElement(_edges[i].GetType().Name.ToString());
                _edges[i].WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Angles");

            foreach (BasicProfileAngle a in _angles.Values)
            {
                writer.WriteStartElement(a.GetType().Name.ToString());
                a.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("BendOrderSteps");
            foreach (BendOrder bo in _bendOrder)
            {
                writer.WriteStartElement(bo.GetType().Name.ToString());
                bo.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("ProfileProduction");
            writer.WriteEndElement();

            _unsafedChanges = false;
        }


        #endregion
    }
}
