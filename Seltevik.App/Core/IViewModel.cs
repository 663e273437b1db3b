/*
 * View models expose a back-navigation command and a settable Profile.
 */
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.Core
{
    public interface IViewModel
    {
        RelayCommand NavigateBackCommand { get; }
        Profile Profile { get; set; }
    }
}
