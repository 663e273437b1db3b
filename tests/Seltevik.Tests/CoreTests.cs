/*
 * Checks the core data layer. It covers profile import from Bendex XML and Variobend binary files,
 * the flat sheet width, BasicProfile storage and its bending sequence, XML round trips of product
 * data, and the 2-D geometry and angle helpers. Each test runs on a fresh instance, so it gets its
 * own temporary directory, and Dispose deletes that directory with everything in it. Points are
 * compared to three decimals through AssertPoints.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Seltevik.Core.Data;
using Seltevik.Core.Data.Import;
using Seltevik.Core.Data.Import.Variobend;
using Seltevik.Core.Data.profex;
using Seltevik.Core.Util;

namespace Seltevik.Tests;

public class CoreTests : IDisposable
{
    /// <summary>
    /// Created in the field initializer, so it is in place before each test body runs.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("seltevik-core").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void BendexFileGivesEdgesWithLengthsAnglesAndHems()
    {
        var xml = new XmlDocument();
        xml.LoadXml("""
            <Bendex><Profile name="Cap" length="2000" thickness="0.7" startangle="10">
              <Segments>
                <Segment length="20" angle="90"/>
                <Segment length="50" angle="-45"/>
                <Segment length="15" angle="0" hemri="3.5" hemtype="closed"/>
              </Segments>
            </Profile></Bendex>
            """);

        var profex = Profex.FromBendex(xml);

        Assert.Equal(("Cap", 2000.0, 0.7), (profex.Name, profex.Length, profex.Thickness));
        Assert.Equal(new[] { 20.0, 50.0, 15.0 }, profex.Edges.Select(e => e.Length));
        // each edge gets the negated angle of the segment before it, the first the start angle
        Assert.Equal(new[] { -10.0, -90.0, 45.0 }, profex.Edges.Select(e => e.Angle));
        // Only the segment marked hemtype "closed" gets hem type 1.
        Assert.Equal(new[] { 0, 0, 1 }, profex.Edges.Select(e => e.HemType));
        // hemri becomes the hem distance of that edge.
        Assert.Equal(3.5, profex.Edges[2].Distance);
    }

    [Fact]
    public void FlatSheetWidthSubtractsSetbacksAndAddsArcs()
    {
        var profex = new Profex { Thickness = 1 };
        profex.Edges.Add(new ProfexEdge(0, 100) { Radius = 1 });
        profex.Edges.Add(new ProfexEdge(90, 50) { Radius = 1 });
        profex.Edges.Add(new ProfexEdge(-60, 30) { Radius = 1 });

        // Gives edge and arc lengths in turn: three edges make five entries.
        double[] segments = profex.GetSegments();

        // setback R+T at 90°, (R+T)·tan(a/2) below; arc on the neutral radius R+T/2
        double setback60 = 2 * Math.Tan(Math.PI / 6);
        // Edge 1 is 100 less its setback of 2 = 98. The 90° arc is π/2·1.5. Edge 2 loses 2 at its
        // start and setback60 (about 1.155) at its end. The 60° arc is π/3·1.5. Edge 3 loses
        // setback60. The first edge's angle 0 is not a bend.
        double[] expected = { 98, Math.PI / 2 * 1.5, 50 - 2 - setback60, Math.PI / 3 * 1.5, 30 - setback60 };
        Assert.Equal(expected.Length, segments.Length);
        for (int i = 0; i < expected.Length; i++)
            Assert.Equal(expected[i], segments[i], 9);
        // The flat width is the sum of all the segments.
        Assert.Equal(expected.Sum(), profex.CalculateFlatSheetWidth(), 9);
    }

    [Fact]
    public void BasicProfileSavesLoadsAndGivesItsBendingSequence()
    {
        var profile = new BasicProfile { Name = "Z" };
        profile.AddEdge(100, 0);
        profile.AddEdge(50, 90);
        profile.AddEdge(30, 90);
        // Bending orders name the two edges on either side of a bend. Each order becomes one step
        // of ToSequence.
        profile.AddBendingOrder(0, 1);
        profile.AddBendingOrder(1, 2);
        string file = Path.Combine(_dir, "z.xml");

        BasicProfile.Save(file, profile);
        var loaded = BasicProfile.Load(file);

        Assert.Equal("Z", loaded.Name);
        Assert.Equal(3, loaded.NumberOfEdges);
        Assert.Equal(90, loaded.GetAngle(1, 2).Value);
        var sequence = loaded.ToSequence();
        Assert.Equal(2, sequence.Length);
        // before the first bend the sheet is flat with the bend line in the origin
        AssertPoints(new[] { (-100.0, 0.0), (0, 0), (50, 0), (80, 0) }, sequence[0].ToPointArray());
        // before the second the first edge stands bent, the second bend line in the origin
        AssertPoints(new[] { (-50.0, 100.0), (-50, 0), (0, 0), (30, 0) }, sequence[1].ToPointArray());

        // an edge added at the beginning: the bend line between it and the old first edge lies in the origin
        var front = new BasicProfile();
        front.AddEdge(100, 0);
        front.AddEdge(50, 90);
        // After the toggle, edges are added at the front, so index 0 then means the new 30 mm
        // edge.
        front.ToggleEndpoint();
        front.AddEdge(30, 45);
        front.AddBendingOrder(0, 1);
        AssertPoints(new[] { (-30.0, 0.0), (0, 0), (100, 0), (150, 0) }, front.ToSequence()[0].ToPointArray());
    }

    [Fact]
    public void ProductDataKeepsAllItsValuesThroughXml()
    {
        // 0.625 is exact in binary, so the thickness must compare equal after the text round trip.
        var data = new ProfileProductData { Name = "Cap", Thickness = 0.625, MaterialName = "Zinc", Color = ColorSide.ColorDown, BendRadius = 1.5, Quantity = 3, StickTogether = true, Length = 2000 };
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ProfileProductData));
        var text = new StringWriter();

        serializer.Serialize(text, data);
        var read = (ProfileProductData)serializer.Deserialize(new StringReader(text.ToString()));

        Assert.Equal((data.Name, data.Thickness, data.MaterialName, data.Color, data.BendRadius, data.Quantity, data.StickTogether, data.Length),
            (read.Name, read.Thickness, read.MaterialName, read.Color, read.BendRadius, read.Quantity, read.StickTogether, read.Length));
    }

    [Fact]
    public void VariobendProfileGivesEdgesAndBendOrder()
    {
        string file = Path.Combine(_dir, "profile.vb");
        var legacy = new LegacyProfil
        {
            abschnitte =
            [
                new ProfilKante(0, 100),
                new ProfilKante(90, 40) { Biegereihenfolge1 = 1, Biegereihenfolge2 = 1 },
                new ProfilBogen(5, 30),
                new ProfilKante(-45, 20) { Biegereihenfolge1 = 2, Biegereihenfolge2 = 2 },
                new ProfilKante(-180, 10) { Biegereihenfolge1 = 3, Biegereihenfolge2 = 4 },
            ]
        };
        // Writes the object under the Variobend type names through LegacyNames, so the importer
        // reads a file laid out as the Variobend writes it.
        using (var stream = File.Create(file))
            new BinaryFormatter { Binder = new LegacyNames() }.Serialize(stream, legacy);
        // A text file with the same extension checks that a file that is not a profile gives null.
        string notAProfile = Path.Combine(_dir, "text.vb");
        File.WriteAllText(notAProfile, "no profile");

        var profile = ProfileImporter.ImportBasicProfile(file, ProfileImportType.Variobend);

        // the embossed arc adds no edge
        Assert.Equal(4, profile.NumberOfEdges);
        Assert.Equal(90, profile.GetAngle(0, 1).Value);
        // The -45° turn sets edge 3 off at 45° from upward, so 20·sin45° ≈ 14.142 is added on both
        // axes. The hem then folds 10 back along the same line.
        AssertPoints(new[] { (0.0, 0.0), (100, 0), (100, 40), (114.142, 54.142), (107.071, 47.071) }, profile.ToPointArray());
        var sequence = profile.ToSequence();
        // The two bends give one step each, and the hem gives two, one for its orders 3 and 4
        // each.
        Assert.Equal(4, sequence.Length);
        // bend 1 is done before bend 2
        AssertPoints(new[] { (-40.0, 100.0), (-40, 0), (0, 0), (20, 0), (30, 0) }, sequence[1].ToPointArray());
        // the hem is pre-bent to -135 in its own direction before it is closed
        AssertPoints(new[] { (14.142, -14.142), (0, 0), (10, 0) }, sequence[3].ToPointArray().Skip(2).ToArray());
        // The import gives null instead of throwing for a file it cannot read.
        Assert.Null(ProfileImporter.ImportBasicProfile(notAProfile, ProfileImportType.Variobend));
    }

    [Fact]
    public void VectorMaths()
    {
        var v = new Vector2D(new PointD(1, 1), new PointD(4, 5));
        // The vector from (1,1) to (4,5) is (3,4), and its length is 5.
        Assert.Equal((3.0, 4.0, 5.0), (v.X, v.Y, v.Length));
        Assert.Equal(Math.PI / 2, new Vector2D(0, 2).Angle, 12);
        Assert.Equal(1, VectorUtil.Normalize(v).Length, 12);
        var r = VectorUtil.Rotate(Vector2D.UnitX, Math.PI / 2);
        // Rounded to 12 places because cos(π/2) is not exactly 0 in floating point.
        Assert.Equal((0, 1), (Math.Round(r.X, 12), Math.Round(r.Y, 12)));
        var left = VectorUtil.TurnLeft(v);
        Assert.Equal((-4.0, 3.0), (left.X, left.Y));
        // Turning from up to right is clockwise, so the signed angle is negative.
        Assert.Equal(-Math.PI / 2, VectorUtil.AngleDir(new Vector2D(0, 1), new Vector2D(1, 0)), 12);
        // 2·(1,0) + 3·(0,1) + (1,1) gives (3,4).
        PointD p = 2 * new Vector2D(1, 0) + new Vector2D(0, 1) * 3 + new PointD(1, 1);
        Assert.Equal((3.0, 4.0), (p.X, p.Y));
        Assert.Equal(5, new PointD(0, 0).DistanceTo(new PointD(3, 4)));
    }

    [Fact]
    public void LineSegmentMaths()
    {
        var l = new LineSegment(1, 1, 3, 1);
        // Turns the end point by 90° about the start, so (3,1) moves to (1,3).
        l.RotateStartPoint(Math.PI / 2);
        Assert.Equal((1, 3), (Math.Round(l.End.X, 12), Math.Round(l.End.Y, 12)));
        // Lengthens the segment by 1 at its end, from 2 to 3.
        l.OffsetEnd(1);
        Assert.Equal(3, l.Length, 12);
        // signed turn from this direction to the other, counterclockwise positive
        var x = new LineSegment(new PointD(0, 0), new PointD(1, 0));
        Assert.Equal(Math.PI / 4, x.AngleBetweenDir(new LineSegment(0, 0, 1, 1)), 12);
        // The direction (-1,-1) lies 135° clockwise from +x.
        Assert.Equal(-3 * Math.PI / 4, x.AngleBetweenDir(new LineSegment(0, 0, -1, -1)), 12);
    }

    [Fact]
    public void CircleIntersections()
    {
        // Centers 8 apart with radius 5 meet at x = 4, where y = ±√(25−16) = ±3.
        var pts = new Circle(new PointD(0, 0), 5).IntersectWith(new Circle(new PointD(8, 0), 5));
        AssertPoints(new[] { (4.0, 3.0), (4.0, -3.0) }, pts);
        // Circles that touch give one point.
        Assert.Single(new Circle(new PointD(0, 0), 2).IntersectWith(new Circle(new PointD(4, 0), 2)));
        Assert.Empty(new Circle(new PointD(0, 0), 1).IntersectWith(new Circle(new PointD(5, 0), 1)));
        // A circle that lies inside the other, without touching it, gives no points.
        Assert.Empty(new Circle(new PointD(0, 0), 5).IntersectWith(new Circle(new PointD(1, 0), 1)));
    }

    [Fact]
    public void AngleMaths()
    {
        Assert.Equal(Math.PI, MathUtil.Deg2Rad(180), 12);
        Assert.Equal(Math.PI / 2, 90.0.Deg2Rad(), 12);
        Assert.Equal(45, MathUtil.Rad2Deg(Math.PI / 4), 12);
        // Angles wrap into the range from 0 to 360: 370 gives 10, -10 gives 350, 720 gives 0.
        Assert.Equal(new[] { 10.0, 350, 0, 90 }, new[] { 370.0, -10, 720, 90 }.Select(MathUtil.ModAngle));
        // At 45° the offset is the radius times tan(22.5°).
        Assert.Equal(2 * Math.Tan(Math.PI / 8), ProfileHelper.GetLineOffset(45, 2, true), 12);
        // At 120° the expected offset is 2, the radius, and not 2·tan 60°.
        Assert.Equal(2, ProfileHelper.GetLineOffset(120, 2, true));
        // The sign of the angle is dropped: -90° on radius 2 gives π.
        Assert.Equal(Math.PI, ProfileHelper.ArcLength(-90, 2, true), 12);
    }

    private static void AssertPoints((double X, double Y)[] expected, PointD[] actual)
    {
        // The counts are compared first, so a missing point fails before the loop indexes past the
        // end.
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.Equal(expected[i].X, actual[i].X, 3);
            Assert.Equal(expected[i].Y, actual[i].Y, 3);
        }
    }

    // a profile as the Variobend writes it: its fields under the names of the Variobend types
    [Serializable]
    private class LegacyProfil
    {
        /// <summary>
        /// Holds edges and arcs in profile order, the list the importer walks through.
        /// </summary>
        public List<ProfilAbschnitt> abschnitte;
        public ProfileType profileType = ProfileType.BendingProfile;
        public bool isMultiPartConicity;
        public int numberOfPiecesToManufacture = 1;
        public int zeroPointOffset;
    }

    /// <summary>
    /// Maps the test types to their Variobend assembly and type names when writing. Any other type
    /// gets null and keeps its own names.
    /// </summary>
    private class LegacyNames : SerializationBinder
    {
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = "Datenspeicher";
            typeName = serializedType == typeof(LegacyProfil) ? "Datenspeicher.Profil"
                : serializedType == typeof(FalzMode) ? "Variobend.HMI.Util.Bender.FalzMode"
                : serializedType.Namespace == typeof(Profil).Namespace ? "Datenspeicher." + serializedType.Name
                : null;
            // Both names are cleared together, so the formatter uses the type's own assembly and
            // type name.
            if (typeName == null) assemblyName = null;
        }

        /// <summary>
        /// Returning null leaves reading to the formatter's default binding; this binder is only
        /// used for writing.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) => null;
    }
}
