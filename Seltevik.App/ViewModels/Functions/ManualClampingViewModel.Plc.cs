using Seltevik.Simulation.Util;

namespace Seltevik.App.ViewModels.Functions
{
    public partial class ManualClampingViewModel
    {
        /// <summary>
        /// The clamping beam closes by hand no further than the minimum distance
        /// </summary>
        private void WriteMinDistToPLC()
        {
            // The minimum distance is sent to the PLC converted to a clamping motor angle.
            PLC.PLC.Instance.Service.Clamping.SetManualMinPosition(ClampingMotor.DistanceToAngle(_minDistance, true));
        }
    }
}
