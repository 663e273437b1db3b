// Stand-in for Eyeshot's devDept.Graphics.Material: a named material with its colour settings.
using System.Drawing;

namespace devDept.Graphics
{
    public class Material
    {
        public Material(string name, Color diffuse)
        {
            Name = name;
            Diffuse = diffuse;
        }

        public string Name { get; set; }
        public Color Diffuse { get; set; }
        public float Environment { get; set; }

        public static Material Aluminium => new Material("Aluminium", Color.FromArgb(173, 178, 189));
    }
}
