// Stand-in for Eyeshot's DXF/DWG and OBJ readers: they take the file or stream and read no geometry, leaving empty results.
using System.IO;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    public abstract class ReadFileAsync
    {
        public Entity[] Entities { get; protected set; } = new Entity[0];
        public BlockKeyedCollection Blocks { get; } = new BlockKeyedCollection();
        public Layer[] Layers { get; protected set; } = new Layer[0];
        public LineType[] LineTypes { get; protected set; } = new LineType[0];
        public TextStyle[] TextStyles { get; protected set; } = new TextStyle[0];

        public void DoWork() { }

        public void AddTo(DesignDocument document)
        {
            document.Entities.AddRange(Entities);
            document.Layers.AddRange(Layers);
            document.Blocks.AddRange(Blocks);
        }
    }

    public class ReadAutodesk : ReadFileAsync
    {
        public ReadAutodesk(string fileName, string password = null, bool fixErrors = false, bool skipProxies = true) { }

        public ReadAutodesk(Stream stream, string password = null, bool fixErrors = false, bool skipProxies = true) { }
    }

    public class ReadOBJ : ReadFileAsync
    {
        public ReadOBJ(Stream objStream, Stream mtlStream) { }
    }
}
