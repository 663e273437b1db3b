/*
 * Subscribes to the PLC diagnostic service's machine status summary event when constructed. The
 * handler takes no action on the event.
 */
using Seltevik.App.Core;
using System;

namespace Seltevik.App.ViewModels.Settings
{
    public class MachineDiagnosticViewModel : BaseViewModel
    {
        public MachineDiagnosticViewModel()
        {
            Seltevik.PLC.PLC.Instance.Service.Diagnostic.MachineStatusSummaryChanged += Diagnostic_MachineStatusSummaryChanged;
        }

        private void Diagnostic_MachineStatusSummaryChanged(object sender, EventArgs e)
        {
        }
    }
}
