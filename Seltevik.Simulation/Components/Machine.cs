/*
 * Creates every machine part and places the repeated gripper pieces at fixed Y offsets. It then
 * listens for the three gripper positions and the cutter position and turns each new value into a
 * relative translation. Each part's constructor registers its own block and entity in
 * MachinePart's shared static lists. The static ProgressTick event is raised once for every part
 * that is constructed.
 */
using Seltevik.Config;
using Seltevik.Core.Util;
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Entity = devDept.Eyeshot.Entities.Entity;

namespace Seltevik.Simulation.Components
{
    public class Machine : MachinePart, IComponentConsumer
    {

        public static event EventHandler ProgressTick;

        /// <summary>
        /// Y offsets along the machine. Entry 0 places the first extra basement and the second
        /// finger base, and entry 1 places the second extra basement and the third finger base.
        /// </summary>
        private double[] dist = new double[] { -870, -1897 };

        /// <summary>
        /// Loaded once, when the class is first used, and read by TableBasement to get its movement
        /// directions.
        /// </summary>
        public static MechDesignData Design = MechDesignData.GetDesignData();

        private Cutter cutter;
        private ClampingBeam clampingBeam;
        private MachineFrame machineFrame;
        private TableBasement tableBasement;
        private GripperBasement gripperBasement;

        private BlockReference[] gripperBaseRef;
        private GripperFingerBase[] gripperFingerBase;

        public Machine() : base("Machine")
        {
            this.clampingBeam = new ClampingBeam();

            var torsionMotor = new TorsionMotor();

            this.machineFrame = new MachineFrame();

            this.tableBasement = new TableBasement();

            this.gripperBasement = new GripperBasement();

            gripperBaseRef = new BlockReference[2];

            // This is one more tick on top of the ones raised by each MachinePart constructor.
            OnProgerssTick();

            // These two references reuse the GripperBasement block, so with the original part
            // there are three basements, at Y = 0, -870 and -1897.
            for (int i = 0; i < this.gripperBaseRef.Length; i++)
            {
                this.gripperBaseRef[i] = new BlockReference(this.gripperBasement.Name);
                this.gripperBaseRef[i].Translate(0, this.dist[i], 0);
                MachinePart.Entities.Add(this.gripperBaseRef[i]);
            }

            this.gripperFingerBase = new GripperFingerBase[3];

            // Finger base 0 stays at the origin, while bases 1 and 2 take dist[0] and dist[1],
            // which lines them up with the basement references.
            for (int i = 0; i < this.gripperFingerBase.Length; i++)
            {
                this.gripperFingerBase[i] = new GripperFingerBase(i);

                if (i > 0)
                    this.gripperFingerBase[i].Translate(0, this.dist[i - 1], 0);
            }

            this.cutter = new Cutter();

            SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition1, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition2, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.GripperPosition3, this);
            SimulationController.Instance.RegisterConsumer(ActiveComponents.CutterPosition, this);
        }

        /// <summary>
        /// Positions are applied as the difference Value - OldValue, so each part's place is the
        /// running sum of all deltas. For example, going from 10 to 25 moves the part +15 in Z.
        /// This relies on OldValue being the last value that was applied.
        /// </summary>
        public void ValueChanged(ValueObject value)
        {
            if (value.Componente == ActiveComponents.GripperPosition1)
            {
                DoubleValue testVal = value as DoubleValue;

                if (testVal.Value != testVal.OldValue)
                    this.gripperFingerBase[0].Translate(0, 0, testVal.Value - testVal.OldValue);
            }
            else if (value.Componente == ActiveComponents.GripperPosition2)
            {
                DoubleValue testVal = value as DoubleValue;

                if (testVal.Value != testVal.OldValue)
                    this.gripperFingerBase[1].Translate(0, 0, testVal.Value - testVal.OldValue);
            }
            else if (value.Componente == ActiveComponents.GripperPosition3)
            {
                DoubleValue testVal = value as DoubleValue;

                if (testVal.Value != testVal.OldValue)
                    this.gripperFingerBase[2].Translate(0, 0, testVal.Value - testVal.OldValue);
            }
            else if (value.Componente == ActiveComponents.CutterPosition)
            {
                DoubleValue testVal = value as DoubleValue;
                // There is no equality check here; an unchanged value simply gives a zero move
                // along Y.
                this.cutter.Translate(0, testVal.Value - testVal.OldValue, 0);
            }
        }


        /// <summary>
        /// Raised with a null sender because the event is static.
        /// </summary>
        public static void OnProgerssTick()
        {
            // Trigger the event
            ProgressTick?.Invoke(null, EventArgs.Empty);
        }

    }
}
