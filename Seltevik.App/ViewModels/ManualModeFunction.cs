/*
 * Describes one selectable manual-mode entry: its display name, icon, image and the view model to
 * show.
 */
using System.Windows.Media;
using Seltevik.App.Core;

namespace Seltevik.App.ViewModels
{
	public class ManualModeFunction
	{
		public string Name { get; set; }
		public Geometry Icon { get; set; }
		public ImageSource Image { get; set; }
		public BaseViewModel ViewModel { get; set; }
	}
}
