/*
 * Builds a 2D sheet cross-section from a profile by alternating straight sections and bend
 * sections placed end to end. All their entities go into one design document's entity list. The
 * same entity objects live in both that list and each section's list, so transforming one moves
 * the other. MoveTo slides the whole sheet along x, and Bend reshapes the bend section lying over
 * x = 0 and reorients every section before it. Flip turns the sheet over and reverses section
 * order, and GetMinX and GetMaxX read its extent.
 */
using Seltevik.Core.Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Seltevik.Simulation.Sheet.v2
{
    public class BendingConfig
    {
        /// <summary>
        /// When true, the profile segments and its bend edges are traversed from the far end.
        /// </summary>
        public bool LoadedReversed { get; set; } = false;
        public int ColorSide { get; set; } = 0;
    }

    public class Sheet
    {
        public Core.Data.profex.Profex Profile
        {
            get;
            private set;
        }

        public BendingConfig Config { get; private set; }
        public EntityList Entities { get => doc.Entities; }
        public double PositionX { get; private set; }
        public List<SheetSection> Sections { get; private set; } = new List<SheetSection>();
        /// <summary>
        /// Owns the entity list that the Entities property exposes.
        /// </summary>
        DesignDocument doc = new DesignDocument();

        public Sheet(Core.Data.profex.Profex profile, BendingConfig config)
        {
            Profile = profile;
            this.Config = config;
            doc.Layers.Add("Sheet");
            InitSheet();
        }

        private void InitSheet()
        {
            // 분리, 만곡 길이들 구함
            var lines = Profile.GetSegments();
            // Bend sections read their angle from Profile.Edges, starting at index 1 going
            // forward, or at the last edge going backward.
            int edgeIdx = 1;
            if (Config.LoadedReversed == true)
            {
                Array.Reverse(lines);
                edgeIdx = Profile.Edges.Count - 1;
            }
            double x = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                // Even positions are straight lengths and odd positions are bend lengths. For
                // example, five segments give section, bend, section, bend, section, with the
                // bends using Edges[1] and Edges[2].
                if (i % 2 == 0) // 직선일 때
                {
                    Sections.Add(new SheetSection(lines[i], Profile.Thickness));
                }
                else // 만곡일 때
                {
                    Sections.Add(new SheetBending(lines[i], Profile.Edges[edgeIdx].Angle, Profile.Thickness));
                    if (Config.LoadedReversed) edgeIdx--;
                    else edgeIdx++;
                }
                // Each section is shifted to its running start. Example: lengths 100, 5, 50 start
                // at 0, 100 and 105, and x ends at 155.
                Sections[Sections.Count - 1].OffsetX(x);
                x += lines[i];
            }
            for (int i = 0; i < Sections.Count; i++)
            {
                Entities.AddRange(Sections[i].Entities);
            }
            // Shifts the whole sheet so that it ends at x = 0, spanning -155 to 0 in the example.
            // PositionX stays 0 here.
            Entities.Translate(-x, 0, 0);
        }

        /// <summary>
        /// Returns 0 when no bend is found. Section 0 is always straight, so Bend treats 0 as
        /// meaning no bend.
        /// </summary>
        int GetBendSectionIndex()
        {
            for (int i = 0; i < Sections.Count; i++)
            {
                if (Sections[i] is SheetBending && Sections[i].IsBendPos()) return i;
            }
            return 0;
        }

        public void MoveTo(double position)
        {
            // The translation is relative. Example: PositionX 0 and position 30 move by +30, and
            // then position 20 moves by -10.
            double dx = position - PositionX;
            Entities.Translate(dx, 0, 0);
            PositionX = position;
        }

        public void Bend(double angleInDegree)
        {
            // Bending 부위 찾기
            int bendingSectionIndex = GetBendSectionIndex();
            if (bendingSectionIndex <= 0) return;
            // Records where the bend's two curves sit in the document list, so the reshaped curves
            // are inserted at the same place.
            int idxA = Entities.IndexOf(Sections[bendingSectionIndex].Entities[0]);
            int idxB = Entities.IndexOf(Sections[bendingSectionIndex].Entities[1]);

            // Ent IDX
            int ent1 = Math.Min(idxA, idxB);
            // The old curves are removed first, so the list never holds both the old and the new
            // shape.
            Sections[bendingSectionIndex].Entities.ForEach(e =>
            {
                Entities.Remove(e);
            });
            SheetBending sb = Sections[bendingSectionIndex] as SheetBending;
            // The previous angle and centre must be read before sb.Bend replaces them, because
            // they are needed to undo the old rotation.
            var pangle = sb.CurrentAngleInDegree;
            var pcenter = sb.Center;
            sb.Bend(angleInDegree);
            Entities.InsertRange(ent1, sb.Entities);
            // Only sections before the bend are moved. A previously flat bend shifts them by the
            // bend length; otherwise they are rotated back about the old centre. They are then
            // rotated by the new angle about the new centre.
            for (int i = 0; i < bendingSectionIndex; i++)
            {
                if (pangle == 0) Sections[i].Entities.Translate(sb.Length, 0, 0);
                else Sections[i].Entities.Rotate((-pangle).Deg2Rad(), Vector3D.AxisZ, pcenter);
                Sections[i].Entities.Rotate(angleInDegree.Deg2Rad(), Vector3D.AxisZ, sb.Center);
            }
        }

        public void Flip()
        {
            // Refreshes the bounding box that the translation below reads.
            Entities.UpdateBoundingBox();
            Point3D pivot = new Point3D(0, 0, 0);

            // Rotating by π about the origin maps (x,y) to (-x,-y). The y shift by Thickness then
            // brings the sheet back to its original y band.
            Entities.Rotate(Math.PI, Vector3D.AxisZ, pivot);
            Entities.Translate(Entities.BoxMax.X + Entities.BoxMin.X, Profile.Thickness, 0);
            // The document order, the section order and each section's curves are all reversed, so
            // indexes keep matching the sheet's new left-to-right layout.
            Entities.Reverse();

            Sections.Reverse();
            Sections.ForEach(s =>
            {
                s.Revese(true);
            });
        }

        public double GetMaxX()
        {
            // Entities without a bounding box are skipped. An empty list or one with no boxes
            // returns 0.
            double x = double.MinValue;
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i].BoxMax != null && ((Point2D)Entities[i].BoxMax).X > x)
                    x = ((Point2D)Entities[i].BoxMax).X;
            }
            return x == double.MinValue ? 0 : x;
        }

        public double GetMinX()
        {
            double x = double.MaxValue;
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i].BoxMin != null && ((Point2D)Entities[i].BoxMin).X < x)
                    x = ((Point2D)Entities[i].BoxMin).X;
            }
            return x == double.MaxValue ? 0 : x;
        }
    }
}
