// Stand-in for Eyeshot namespaces the project imports but takes no type from: each holds one internal marker so the imports resolve.
namespace devDept.Eyeshot.Labels
{
    internal static class Marker { }
}

namespace devDept.Eyeshot.Rendered
{
    internal static class Marker { }
}

namespace devDept.Eyeshot.Controls
{
    internal static class Marker { }
}

namespace devDept.Serialization
{
    internal static class Marker { }
}
