/*
 * Builds five BendCorrectionControlViewModel instances up front, so indexes 0 to 4 of the array
 * never hold null.
 */
using Seltevik.App.Core;
using Seltevik.App.ViewModels.Controls;

using GalaSoft.MvvmLight.Command;

using Seltevik.Config;
using Seltevik.Core.Util;

namespace Seltevik.App.ViewModels.Settings
{
    public class BendCorrectionSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// This is a public field, not a property, so replacing the array raises no change
        /// notification.
        /// </summary>
        public BendCorrectionControlViewModel[] ControlViewModel;

        public BendCorrectionSettingsViewModel()
        {
            ControlViewModel = new BendCorrectionControlViewModel[5];
            for (int i = 0; i < ControlViewModel.Length; i++)
            {
                ControlViewModel[i] = new BendCorrectionControlViewModel();
               
            }
        }

    }
}
