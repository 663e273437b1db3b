namespace Seltevik.App.Core
{
    /// <summary>
    /// Bend step of a profile while its commands are created: beam, tool and the bend after it
    /// </summary>
    public class ProfileExecutingStep
    {
        public double ToolRadius { get; set; }

        public bool IsUp { get; set; }

        public bool IsLast { get; set; }

        /// <summary>
        /// Refers to another step of the same type, not a plain direction value.
        /// </summary>
        public ProfileExecutingStep NextStepDirection { get; set; }
    }
}
