/*
 * Holds the user's choice to delete a corrupted profile and mirrors each change into ReturnValue.
 */
using Seltevik.App.Core;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Seltevik.App.ViewModels.Dialogs
{
	public class CorruptProfileDialogViewModel : DialogViewModel
	{
		private bool _deleteCorruptedProfile;

		public bool DeleteCorruptedProfile
		{
			get { return _deleteCorruptedProfile; }
			set
			{
				if (_deleteCorruptedProfile == value) return;
				_deleteCorruptedProfile = value;
				RaisePropertyChanged("DeleteCorruptedProfile");
				ReturnValue = value;
			}
		}

		public CorruptProfileDialogViewModel()
		{
			DeleteCorruptedProfile = false;
            // Set directly because assigning the default false above is skipped by the setter's
            // equality guard.
            ReturnValue=false;
		}
	}
}
