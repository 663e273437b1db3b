using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;

namespace Seltevik.App.ViewModels
{
	public partial class ManualModeViewModel
	{
		/// <summary>
		/// Both beams bend on the standard path of the selected material's tool radius
		/// </summary>
		private void UpdateToolRadius()
		{
			// With no selected material nothing is sent, and both beams keep whatever bend path
			// they had before.
			var material = MaterialViewModel.SelectedMaterial;
			if (material == null)
				return;

			PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandBendingChangePath(BendCheekPosition.Upper, BendPathType.Standard,
				material.MaterialBendInfo.ToolRadius, material.Thickness, 1.5));
			PLC.PLC.Instance.Service.CommandController.SendCommand(new CommandBendingChangePath(BendCheekPosition.Lower, BendPathType.Standard,
				material.MaterialBendInfo.ToolRadius, material.Thickness, 1.5));
		}
	}
}
