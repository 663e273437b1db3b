// The profile files of the drafting screens. Only the contour pick of the DXF import runs here: the import itself
// works on a Design control, the PDF job sheet on a System.Drawing bitmap with fonts read through WPF pack URIs,
// the profiles browser and ProfileService on WPF icons and dialogs, and the simulation screen on its viewport
// (its sheet stepping is in SimulationTests). Those are checked by building and reading.
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using Seltevik.App.Core;

namespace Seltevik.Tests;

public class AppDraftingFilesTests
{
    [Fact]
    public void ClickedCurveOfADxfDrawingPicksItsConnectedContourOnItsLayer()
    {
        // a profile of lines and arcs on layer "Profil" (leg, bend, web, bend, flange, a stray line) and a frame line on "Rahmen"
        var reader = new ReadAutodesk(Path.Combine(AppContext.BaseDirectory, "Profile.dxf"));
        reader.DoWork();
        var drawing = new EntityList(reader.Entities);
        // The expected order below depends on this being the third entity read from the file. The
        // file's layout comment calls it the web.
        var web = drawing[2];

        var curves = CurveHelpers.ExtractCurves(drawing, web.LayerName);
        var contour = CurveHelpers.ExtractConnectedContour((ICurve)web, curves);

        Assert.Equal(6, curves.Count);
        // Five of the six curves make up the contour, and the order starts from the clicked curve.
        // curves[5] is not in the contour.
        Assert.Equal(new[] { curves[2], curves[1], curves[3], curves[4], curves[0] }, contour);
        // the bends are quarter circles, the second one running across 0 degrees
        Assert.Equal(150 + 5 * Math.PI, contour.Sum(c => c.Length()), 6);
    }
}
