using System;
using Seltevik.App.Core;
using Seltevik.Config;

namespace Seltevik.App.ViewModels.Functions
{
    public partial class ManualCutViewModel
    {
        /// <summary>
        /// Repeats the last length entered in the next field
        /// </summary>
        private void Copy()
        {
            // Find the first empty field among the nine entry fields; i ends on it, or at 9 when
            // all are filled.
            int i = 0;
            while (i < 9 && Length[i] > 0)
                i++;

            // No entry yet (i is 0) or all nine fields full (i is 9) leaves the list unchanged.
            if (i > 0 && i < 9)
                Length[i] = Length[i - 1];
        }

        /// <summary>
        /// Downloads the cut program to the PLC: the sheet is cut into the lengths entered, one after the other
        /// </summary>
        private void Run()
        {
            bool isInch = MachineConfigService.Instance.ConfigData.AppConfig.IsInch;
            double width = isInch ? App.ToMM(SheetWidth) : SheetWidth;

            var factory = new CommandFactory(manualModeViewModel.MaterialViewModel.SelectedMaterial, width, UseTable, UseGripper, true);
            if (UseGripper)
                factory.TakeSheet2(width, true, width);

            // The gripper moves to the width still left before each cut; width 500 with lengths
            // 200 and 200 gives cuts at 300 and 100.
            double rest = width;
            for (int i = 0; i < 9 && Length[i] > 0; i++)
            {
                rest -= isInch ? App.ToMM(Length[i]) : Length[i];
                // A length that uses up the rest of the sheet produces no cut.
                if (rest <= 0)
                    break;
                factory.MoveGripperToCut(rest);
                factory.Cut();
            }

            factory.FinalizeCommands(true, false);
            PLC.PLC.Instance.Service.CommandController.DownloadProgram(factory.Commands);
        }
    }
}
