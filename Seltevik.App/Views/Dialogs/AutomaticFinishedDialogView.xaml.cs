/*
 * Loads the XAML layout of this dialog content and holds no other code.
 */
using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    public partial class AutomaticFinishedDialogView : UserControl
    {
        public AutomaticFinishedDialogView()
        {
            InitializeComponent();
        }
    }
}
