using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    public partial class EnterValueDialogView : UserControl
    {
        public EnterValueDialogView()
        {
            InitializeComponent();
        }
    }
}
