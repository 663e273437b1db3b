using Seltevik.App.Core;
using Seltevik.Core.Util;



namespace Seltevik.App.ViewModels.Settings
{
    /// <summary>
    /// Has no properties or commands, and the constructor does no work.
    /// </summary>
    public class CloudSettingsViewModel : BaseViewModel
    {
        

        public CloudSettingsViewModel()
        {
            
        }

    }
}
