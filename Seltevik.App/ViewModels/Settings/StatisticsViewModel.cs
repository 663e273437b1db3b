/*
 * Exposes machine usage counters. All of them come from one StatisticData snapshot that the
 * constructor fetches from the PLC, so the values stay fixed for the life of the instance.
 */
using GalaSoft.MvvmLight.Command;
using Seltevik.App.Core;
using Seltevik.PLC;
using Seltevik.PLC.Data;

namespace Seltevik.App.ViewModels.Settings
{
    class StatisticViewModel : BaseViewModel
    {
        private StatisticData data;
        public double OperatingHours => data.OperatingHours;

        public double TotalHours => data.PowerOnHours;
        /// <summary>
        /// Adds automatic and manual starts; for example, 4 automatic plus 6 manual gives 10.
        /// </summary>
        public int ProfilesStarted => data.ProcessAutoStart + data.ProcessStart;

        public int TotalBendUp => data.AutoBendUp + data.ManualBendUp;
        public int TotalBendDown => data.AutoBendDown + data.ManualBendDown;
        /// <summary>
        /// Built from the two direction totals, each of which already adds automatic and manual
        /// bends.
        /// </summary>
        public int TotalBends => TotalBendDown + TotalBendUp;
        public int TotalClamps => data.TotalClamps;
        public int TotalBendsEmbossDown => data.TotalBendEmbossDown;
        public int TotalBendsEmbossUp => data.TotalBendEmbossUp;

        public int TotalCuttings => data.AutoCut + data.ManualCut;

        public StatisticViewModel()
        {
            this.data = PLC.PLC.Instance.Service.Machine.GetStatisticData();
        }
    }
}
