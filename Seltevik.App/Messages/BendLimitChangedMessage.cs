/*
 * Carries a new maximum bend angle, set only by its constructor.
 */
namespace Seltevik.App.Messages
{
    public class BendLimitChangedMessage
    {
        public double MaxAngle { get; private set; }

        public BendLimitChangedMessage(double maxAngle)
        {
            MaxAngle = maxAngle;
        }
    }
}
