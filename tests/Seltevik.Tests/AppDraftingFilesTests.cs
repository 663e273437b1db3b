// The profile files of the drafting screens. Only the contour pick of the DXF import runs here: the import itself
// works on a Design control, the PDF job sheet on a System.Drawing bitmap with fonts read through WPF pack URIs,
// the profiles browser and ProfileService on WPF icons and dialogs, and the simulation screen on its viewport
// (its sheet stepping is in SimulationTests). Those are checked by building and reading.
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Seltevik.App.Core;

namespace Seltevik.Tests;

public class AppDraftingFilesTests
{
    [Fact]
    public void ClickedCurveOfADxfDrawingPicksItsConnectedContourOnItsLayer()
    {
        var leg = new Line(0, 50, 0, 0) { LayerName = "Profil" };
        var web = new Line(0, 0, 100, 0) { LayerName = "Profil" };
        var flange = new Line(100, 0, 100, 20) { LayerName = "Profil" };
        var stray = new Line(200, 0, 300, 0) { LayerName = "Profil" };
        var frame = new Line(0, 0, -40, 0) { LayerName = "Rahmen" };
        var drawing = new EntityList(new Entity[] { leg, stray, web, frame, flange });

        var curves = CurveHelpers.ExtractCurves(drawing, web.LayerName);
        var contour = CurveHelpers.ExtractConnectedContour(web, curves);

        Assert.Equal(4, curves.Count);
        Assert.Equal(new ICurve[] { web, leg, flange }, contour);
    }
}
