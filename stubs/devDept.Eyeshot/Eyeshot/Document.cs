// Stand-in for Eyeshot's document objects (blocks, layers, line types, text styles, materials and their keyed collections): plain containers.
using System.Collections.ObjectModel;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class NamedCollection<T> : KeyedCollection<string, T>
    {
        private readonly Func<T, string> _key;

        public NamedCollection(Func<T, string> key) : base(StringComparer.OrdinalIgnoreCase)
        {
            _key = key;
        }

        protected override string GetKeyForItem(T item) => _key(item);

        public bool TryAdd(T item)
        {
            if (Contains(GetKeyForItem(item))) return false;
            Add(item);
            return true;
        }

        public bool TryRemove(string name) => Remove(name);

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var i in items) TryAdd(i);
        }
    }

    public class Block
    {
        public Block(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public EntityList Entities { get; set; } = new EntityList();
        public linearUnitsType Units { get; set; } = linearUnitsType.Millimeters;
    }

    public class BlockKeyedCollection : NamedCollection<Block>
    {
        public BlockKeyedCollection() : base(b => b.Name) { }
    }

    public class Layer
    {
        public Layer(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public Color Color { get; set; } = Color.Black;
        public bool Visible { get; set; } = true;
        public float LineWeight { get; set; } = 1;
    }

    public class LayerKeyedCollection : NamedCollection<Layer>
    {
        private readonly Func<EntityList> _entities;

        public LayerKeyedCollection() : this(() => null) { }

        internal LayerKeyedCollection(Func<EntityList> entities) : base(l => l.Name)
        {
            _entities = entities;
        }

        public Layer Add(string name)
        {
            var layer = new Layer(name);
            TryAdd(layer);
            return this[name];
        }

        // removes all the entities on the layer
        public void Empty(string name) => _entities()?.RemoveAll(e => string.Equals(e.LayerName, name, StringComparison.OrdinalIgnoreCase));
    }

    public class LineType
    {
        public LineType(string name, float[] pattern)
        {
            Name = name;
            Pattern = pattern;
        }

        public string Name { get; set; }
        public float[] Pattern { get; set; }
    }

    public class LineTypeKeyedCollection : NamedCollection<LineType>
    {
        public LineTypeKeyedCollection() : base(l => l.Name) { }
    }

    public class TextStyle
    {
        public string Name { get; set; }
    }

    public class TextStyleKeyedCollection : NamedCollection<TextStyle>
    {
        public TextStyleKeyedCollection() : base(t => t.Name) { }
    }

    public class MaterialKeyedCollection : NamedCollection<Material>
    {
        public MaterialKeyedCollection() : base(m => m.Name) { }
    }

    public class DesignDocument
    {
        public DesignDocument()
        {
            Layers = new LayerKeyedCollection(() => Entities);
        }

        public EntityList Entities { get; set; } = new EntityList();
        public LayerKeyedCollection Layers { get; }
        public BlockKeyedCollection Blocks { get; } = new BlockKeyedCollection();
        public LineTypeKeyedCollection LineTypes { get; } = new LineTypeKeyedCollection();
        public TextStyleKeyedCollection TextStyles { get; } = new TextStyleKeyedCollection();
        public MaterialKeyedCollection Materials { get; } = new MaterialKeyedCollection();
        public linearUnitsType Units { get; set; } = linearUnitsType.Millimeters;
    }
}
