/*
 * Assembles one numbered gripper from its static body, an actuator and an upper and a lower
 * finger, and moves them together when the open-gripper value changes. The three children are
 * created first so that LoadFiles can put them inside this part's block, which makes every later
 * translation of this part carry them along. Every gripper registers for the same OpenGripper
 * value, so all of them open and close together.
 */
using Seltevik.Simulation.Controller;
using devDept.Eyeshot;
using System.Windows;

namespace Seltevik.Simulation.Components
{
    public class GripperFingerBase : MachinePart, IComponentConsumer
    {
        private GripperActuator gripperActuator;
        private GripperFingerUpper fingerUpper;
        private GripperFingerLower fingerLower;
        /// <summary>
        /// The child parts must exist before LoadFiles runs, because it adds them to this part's
        /// block.
        /// </summary>
        public GripperFingerBase(int nbr) : base($"GripperFingerBase{nbr}")
        {
            this.gripperActuator = new GripperActuator(nbr);
            this.fingerLower = new GripperFingerLower(nbr);
            this.fingerUpper = new GripperFingerUpper(nbr);
            this.LoadFiles();
            SimulationController.Instance.RegisterConsumer(ActiveComponents.OpenGripper, this);
        }

        public void ValueChanged(ValueObject value)
        {
            if (value.Componente == ActiveComponents.OpenGripper)
            {
                BooleanValue testVal = value as BooleanValue;

                // Only an actual change is acted on, so repeating the same value does not move the
                // parts twice. The open and close moves are exact opposites (actuator -50 then +50
                // in Z), so alternating true and false returns the parts to where they started.
                if (testVal.Value != testVal.OldValue)
                {
                    if (testVal.Value == true)
                    {
                        this.gripperActuator.Translate(0, 0, -50);
                        this.fingerUpper.OpenGripper(true);
                        this.fingerLower.OpenGripper(true);
                    }
                    else
                    {
                        this.gripperActuator.Translate(0, 0, 50);
                        this.fingerUpper.OpenGripper(false);
                        this.fingerLower.OpenGripper(false);
                    }
                }
            }
        }

        private void LoadFiles()
        {

            Block blk1 = new Block(this.Name);

            AddEntities(LoadObjFile("/Gripper/Greiferzange_statisch"), blk1);

            // These children are not in Entities, so they are drawn only as members of this block.
            blk1.Entities.Add(this.gripperActuator);
            blk1.Entities.Add(this.fingerLower);
            blk1.Entities.Add(this.fingerUpper);


            Seltevik.Simulation.Components.MachinePart.Blocks.Add(blk1);
            MachinePart.Entities.Add(this);
        }
    }
}
