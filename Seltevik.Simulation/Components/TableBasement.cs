/*
 * Builds the static table base and its movable tabletops. It turns the single TablePosition
 * distance into a 2D point along two design directions and moves the tabletops by the change since
 * the last value.
 */
using Seltevik.Config;
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System;
using System.Linq;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class TableBasement : MachinePart, IComponentConsumer
    {
        private Tabletops tabletops;

        /// <summary>
        /// Last applied 2D position, kept so that each update moves the tabletops only by the
        /// difference.
        /// </summary>
        private double _x;
        private double _y;

        public TableBasement() : base("TableBasement")
        {
            this.LoadFiles();
            this.tabletops = new Tabletops();
            this._x = 0;
            this._y = 0;
            SimulationController.Instance.RegisterConsumer(ActiveComponents.TablePosition, this);
        }

        public void ValueChanged(ValueObject value)
        {
            if (value.Componente == ActiveComponents.TablePosition)
            {
                var axisTable1 = Machine.Design.MoveDir_Table1;
                var axisTable2 = Machine.Design.MoveDir_Table2;

                var distance = value as DoubleValue;
                var maxDist = axisTable1.Length;

                // The distance first runs along the first direction up to that direction's Length,
                // and any remainder runs along the second direction. For example, with Length 100
                // a value of 150 gives x1 = 100 and y1 = 50, while a value of 40 gives x1 = 40 and
                // y1 = 0. A negative value stays entirely on the first direction.
                double x1 = Math.Min(distance.Value, maxDist);
                double y1 = Math.Max(0, distance.Value - maxDist);

                Vector2D distVector = VectorUtil.Normalize(axisTable1) * x1 + VectorUtil.Normalize(axisTable2) * y1;

                double dx = distVector.X - this._x;
                double dy = distVector.Y - this._y;

                // The 2D X component moves the tabletops along world Z, and the 2D Y component
                // moves them along world X.
                this.tabletops.Translate(dy, 0, dx);
                this._x += dx;
                this._y += dy;
            }
        }


        private void LoadFiles()
        {
            Block blk1 = new Block(this.Name);
            AddEntities(LoadObjFile("/Table/Tisch_statisch"), blk1);

            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
            MachinePart.Entities.Add(this);
        }
    }
}
