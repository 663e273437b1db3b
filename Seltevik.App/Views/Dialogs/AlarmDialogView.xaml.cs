/*
 * Only loads the XAML layout of this dialog content; there is no logic.
 */
using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    public partial class AlarmDialogView : UserControl
    {
        public AlarmDialogView()
        {
            InitializeComponent();
        }
    }
}
