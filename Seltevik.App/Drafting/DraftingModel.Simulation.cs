using System;
using System.Collections.Generic;
using System.Linq;
using Seltevik.App.Core;
using Seltevik.Config;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Seltevik.App.Drafting;

public partial class DraftingModel : Design
{
    /// <summary>
    /// Bend positions on the flat sheet: [0] measured from the start of the profile, [1] from its end.
    /// </summary>
    private Bow[][] CalcBendPos()
    {
        // Walks the outer outline OutlineList[0] in step with DraftingList and sums the developed
        // length. An arc's bow sits at the middle of its developed length; a curve's bow sits at
        // its start.
        var fromStart = new List<Bow>();
        var thickness = ViewModel.Profile.MaterialData.Thickness;
        var pos = 0.0;

        for (var i = 0; i < OutlineList[0].Count && i < DraftingList.Count; i++)
        {
            var entity = OutlineList[0][i];
            if (entity is BendArc outer)
            {
                // Assumes OutlineList[1] has a BendArc at every index where OutlineList[0] has
                // one.
                var radius = Math.Max(outer.Radius, ((BendArc)OutlineList[1][i]).Radius);
                // Developed length on the neutral fibre is the larger radius of both outline sides
                // minus half the thickness, times the angle. Example: radius 3, thickness 1 and
                // 90° give 2.5 · π/2 ≈ 3.93, with the bow at pos + 1.96.
                var len = (radius - thickness / 2) * outer.AngleInRadians;
                var arc = DraftingList[i] as BendArc;
                if (arc != null)
                {
                    var bow = new Bow(arc.ID, pos + len / 2, arc.SignedAngleInDegrees, arc.BendOrder1, arc.BendOrder2,
                        radius, GetConicity(i - 1), GetConicity(i + 1));
                    bow.Arc = arc;
                    fromStart.Add(bow);
                }
                pos += len;
            }
            else if (entity is BendCurve curve)
            {
                var bow = new Bow(curve.ID, pos);
                bow.Order1 = (DraftingList[i] as BendCurve)?.BendOrder1 ?? 0;
                bow.Conicity = bow.OrigConicity = curve.Conicity;
                bow.ConicityRev = curve.Conicity;
                fromStart.Add(bow);
                pos += curve.Length();
            }
            else if (entity is ICurve line)
            {
                pos += line.Length();
            }
        }

        var width = pos;
        var fromEnd = new List<Bow>();
        foreach (var b in fromStart)
        {
            Bow r;
            if (b.IsCurve)
            {
                var curve = OutlineList[0].OfType<BendCurve>().First(c => c.ID == b.ID);
                // Seen from the other end, a curve starts at its far end, hence the extra length.
                // Conicities are swapped.
                r = new Bow(b.ID, width - b.Pos - curve.Length());
                r.Order1 = b.Order1;
                r.Conicity = r.OrigConicity = b.ConicityRev;
                r.ConicityRev = b.Conicity;
                r.DirFac = -1;
            }
            else
            {
                r = new Bow(b.ID, width - b.Pos, b.Angle, b.Order1, b.Order2, b.Radius, b.ConicityRev, b.Conicity);
                r.Arc = b.Arc;
            }
            // Inserting at the front keeps fromEnd ordered by rising position.
            fromEnd.Insert(0, r);
        }

        SetFlapSizes(fromStart, width);
        SetFlapSizes(fromEnd, width);

        return new[] { fromStart.ToArray(), fromEnd.ToArray() };
    }

    private double GetConicity(int idx)
    {
        if (idx < 0 || idx >= DraftingList.Count)
            return 0;
        if (DraftingList[idx] is BendLine line)
            return line.Conicity;
        if (DraftingList[idx] is BendCurve curve)
            return curve.Conicity;
        return 0;
    }

    private void SetFlapSizes(List<Bow> bows, double width)
    {
        for (var i = 0; i < bows.Count; i++)
        {
            var bow = bows[i];
            bow.Profile = ViewModel.Profile;
            bow.DefaultClampOpen = MachineConfigService.Instance.ConfigData.Clamping.CLAMPING_MAX;

            // the flap outside the machine reaches to the next bend or to the end of the sheet
            var next = i + 1 < bows.Count ? bows[i + 1].Pos : width;
            // Example: bows at 10 and 40 on a sheet 100 wide get heights 30 and 60.
            bow.Height = Math.Round(next - bow.Pos, 3);
            bow.InsideWidth = bow.Height;
            bow.OutsideHeight = bow.Height + ViewModel.Profile.MaterialData.Thickness;
        }
    }

    /// <summary>
    /// Shows the sheet in the 2D simulation as it is after the bend step with the given order number
    /// (values below 1 show no step).
    /// </summary>
    public void SimulateBending(int orderNumber)
    {
        var simulation = ViewModel.SimulationModel;
        var bends = ViewModel.Profile.BendSetup?.BendPos;

        if (simulation == null)
            return;

        // For values below 1 or when there are no bends, the sheet is removed and the machine
        // homed.
        if (orderNumber < 1 || bends == null || bends.Length == 0)
        {
            ViewModel.CurrentSimulationBow = null;
            simulation.RemoveSheet();
            simulation.HomeBending();
            simulation.Invalidate();
            return;
        }

        var totalConicity = bends.Sum(b => b.Conicity);
        simulation.LoadSheet(ViewModel.Profile.MaterialData, CalculateSheetWidth(),
            ViewModel.Profile.BendSetup.UserDefinedToolRadius, totalConicity);
        if (ViewModel.UpsideDown)
            simulation.FlipSheet();

        Bow current = null;
        // Steps are replayed by order number, and a missing number stops the replay. The requested
        // step is positioned but not bent, so the view shows the moment before it. Curves are only
        // positioned.
        for (var order = 1; order <= orderNumber; order++)
        {
            var bow = bends.FirstOrDefault(b => b.Order1 == order || b.Order2 == order);
            if (bow == null)
                break;

            var isSecondStep = bow.Order2 == order;
            if (!isSecondStep)
            {
                if (bow.Flip)
                    simulation.FlipSheet();
                if (bow.Rotate)
                    simulation.RotateSheet();
                simulation.MoveStopper(bow.Pos, bow.Conicity);
            }

            current = bow;
            if (order == orderNumber)
                break;

            if (bow.IsCurve)
                continue;

            // A hem is first bent to 150° and closed to 180° in its second step, both with the
            // sign of the bow angle. For example, −90 gives −150 and then −180.
            var angle = isSecondStep || !bow.IsHem ? bow.Angle : 150 * Math.Sign(bow.Angle);
            if (isSecondStep)
                angle = 180 * Math.Sign(bow.Angle);
            simulation.Bend(angle, angle > 0, bow.IsSmartBend);
        }

        ViewModel.CurrentSimulationBow = current;
        if (current != null)
        {
            simulation.SetFingerPos(current.FingerPos);
            simulation.SetBendPos(current.ParkPosition);
        }
        simulation.IsShowBendStart = ViewModel.ShowBegin;
        simulation.ZoomFit(50);
        simulation.Invalidate();
    }

    /// <summary>
    /// Draws the developed sheet with its bend lines into the layer "Flat".
    /// </summary>
    private void DrawFlatSheet()
    {
        if (!Layers.Contains("Flat"))
            return;

        Layers.Empty("Flat");
        if (DraftingList.Count == 0 || OutlineList[0].Count == 0)
            return;

        var width = CalculateSheetWidth();
        var length = ViewModel.Profile.ProfileLength;

        var sheet = new LinearPath(new List<Point3D>
        {
            new Point3D(0, 0), new Point3D(width, 0), new Point3D(width, length), new Point3D(0, length), new Point3D(0, 0)
        });
        Entities.Add(sheet, "Flat");

        foreach (var bow in CalcBendPos()[0])
        {
            var bendLine = new Line(bow.Pos, 0, bow.Pos, length);
            // Negative angles are drawn blue, all others red.
            bendLine.Color = bow.Angle < 0 ? System.Drawing.Color.Blue : System.Drawing.Color.Red;
            bendLine.ColorMethod = colorMethodType.byEntity;
            Entities.Add(bendLine, "Flat");
        }

        Entities.Regen();
    }

    private static double DistToMid(Entity entity, Point3D point)
    {
        return ((Line)entity).MidPoint.DistanceTo(point);
    }

    private static double DistToCenter(Entity entity, Point3D point)
    {
        return ((Arc)entity).Center.DistanceTo(point);
    }
}
