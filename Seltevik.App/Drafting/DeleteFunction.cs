/*
 * Removes the bend at one end of the drawn profile by dropping a line and its adjacent arc from
 * DraftingList. The new end line is then lengthened by a distance derived from
 * DraftingShape.GetMetricsPoint. The profile's sequence step is removed on the same side, and the
 * view is notified and refreshed.
 */
using Seltevik.App.Core;
using devDept.Geometry;
using System.Runtime.Intrinsics.X86;

namespace Seltevik.App.Drafting
{
    public class DeleteFunction : DraftingFunction
    {
        /// <summary>
        /// True removes at the start of the list, false at the end.
        /// </summary>
        private bool _reversInsert;

        public DeleteFunction(bool reverse)
        {
            this._reversInsert = reverse;
        }



        public override void Execute()
        {
            // Needs at least line, arc, line; with two or fewer entries nothing happens.
            if (DraftingList.Count > 2)
            {
                if(_reversInsert)
                {
                    var bArc = DraftingList[1] as BendArc;
                    // The metrics are computed before RemoveRange because they need the arc and
                    // both lines around it.
                    var treatPoints = DraftingShape.GetMetricsPoint(DraftingList[0] as BendLine, DraftingList[2] as BendLine, bArc.Radius, bArc.AngleInRadians, 0);
                    DraftingList.RemoveRange(0, 2);

                    if (treatPoints.Length != 0)
                    {
                        var nextLine = DraftingList[0] as BendLine;
                        var dist2Vect = (Vector3D)(nextLine.Direction.Clone());
                        dist2Vect.Normalize();
                        // The new first line is extended backwards along its own direction by the
                        // distance from treatPoints[1] to its start point; the other branch
                        // extends the last line forward by the distance from treatPoints[0] to its
                        // end point.
                        dist2Vect = dist2Vect * treatPoints[1].DistanceTo(nextLine.StartPoint);
                        nextLine.StartPoint -= dist2Vect;
                    }
                }
                else
                {
                    var bArc = DraftingList[DraftingList.Count-2] as BendArc;
                    var preLine = DraftingShape.GetLineAt(DraftingList.Count - 3, false);
                    var nextLine = DraftingShape.GetLineAt(DraftingList.Count - 1, true);
                    var treatPoints = DraftingShape.GetMetricsPoint(preLine, nextLine, bArc.Radius, bArc.AngleInRadians, 0);
                    DraftingList.RemoveRange(DraftingList.Count - 2, 2);

                    if (treatPoints.Length != 0)
                    {
                        var preL = DraftingShape.GetLineAt(DraftingList.Count - 1, false);
                        var dist2Vect = (Vector3D)(preL.Direction.Clone());
                        dist2Vect.Normalize();
                        dist2Vect = dist2Vect * treatPoints[0].DistanceTo(preL.EndPoint);
                        preL.EndPoint += dist2Vect;
                    }


                }


                ViewModel.Profile.RemoveSequenceStep(_reversInsert);
                ViewModel.RaisePropertyChanged("DrawingAngle");
                Model.FullRefresh();
            }

        }


    }
}
