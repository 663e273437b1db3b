// Stand-in for Eyeshot's DXF/DWG and OBJ readers, a plain stand-in of part of a CAD library (no served package reads DXF):
// the DXF reader reads an ASCII DXF's layers (its LAYER table) and its LINE, ARC and LWPOLYLINE entities and skips the rest;
// the OBJ reader reads no geometry, leaving empty results.
using System.Globalization;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    public abstract class ReadFileAsync
    {
        public Entity[] Entities { get; protected set; } = new Entity[0];
        public BlockKeyedCollection Blocks { get; } = new BlockKeyedCollection();
        public Layer[] Layers { get; protected set; } = new Layer[0];
        public LineType[] LineTypes { get; protected set; } = new LineType[0];
        public TextStyle[] TextStyles { get; protected set; } = new TextStyle[0];

        public virtual void DoWork() { }

        public void AddTo(DesignDocument document)
        {
            document.Entities.AddRange(Entities);
            document.Layers.AddRange(Layers);
            document.Blocks.AddRange(Blocks);
        }
    }

    public class ReadAutodesk : ReadFileAsync
    {
        private readonly Func<TextReader> _open;

        public ReadAutodesk(string fileName, string password = null, bool fixErrors = false, bool skipProxies = true)
        {
            _open = () => new StreamReader(fileName);
        }

        public ReadAutodesk(Stream stream, string password = null, bool fixErrors = false, bool skipProxies = true)
        {
            _open = () => new StreamReader(stream, leaveOpen: true);
        }

        // the file is a list of group code / value line pairs; each group code 0 starts a record (section, table entry, entity)
        public override void DoWork()
        {
            var records = new List<(string Type, List<(int Code, string Value)> Pairs)>();
            using (var text = _open())
            {
                string line;
                while ((line = text.ReadLine()) != null && int.TryParse(line, out int code))
                {
                    string value = text.ReadLine()?.Trim();
                    if (code == 0) records.Add((value, new List<(int, string)>()));
                    else if (records.Count > 0) records[^1].Pairs.Add((code, value));
                }
            }

            var layers = new List<Layer>();
            var entities = new List<Entity>();
            string section = null;
            foreach (var (type, pairs) in records)
            {
                double[] all(int code) => pairs.Where(p => p.Code == code).Select(p => double.Parse(p.Value, CultureInfo.InvariantCulture)).ToArray();
                double d(int code) => all(code).FirstOrDefault();
                string name(int code) => pairs.FirstOrDefault(p => p.Code == code).Value;
                if (type == "SECTION") section = name(2);
                else if (type == "LAYER") layers.Add(new Layer(name(2)));
                else if (section == "ENTITIES")
                {
                    Entity e = null;
                    if (type == "LINE") e = new Line(d(10), d(20), d(30), d(11), d(21), d(31));
                    // a DXF arc runs counter-clockwise from its start angle to its end angle (degrees), across 0 when the end is lower
                    else if (type == "ARC") e = new Arc(new Point3D(d(10), d(20), d(30)), d(40), d(50) * Math.PI / 180, (d(51) < d(50) ? d(51) + 360 : d(51)) * Math.PI / 180);
                    else if (type == "LWPOLYLINE")
                    {
                        double[] x = all(10), y = all(20);
                        double z = d(38);
                        var points = x.Select((xi, i) => new Point3D(xi, y[i], z)).ToList();
                        if (((int)d(70) & 1) == 1) points.Add((Point3D)points[0].Clone());
                        e = new LinearPath(points);
                    }
                    if (e == null) continue;
                    e.LayerName = name(8) ?? "0";
                    entities.Add(e);
                }
            }
            if (!layers.Any(l => l.Name == "0")) layers.Insert(0, new Layer("0"));
            Layers = layers.ToArray();
            Entities = entities.ToArray();
        }
    }

    public class ReadOBJ : ReadFileAsync
    {
        public ReadOBJ(Stream objStream, Stream mtlStream) { }
    }
}
