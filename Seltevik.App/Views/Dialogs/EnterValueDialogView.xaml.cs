using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    public partial class EnterValueDialogView : UserControl
    {
        /// <summary>
        /// The keyboard target follows the data context; any other context type clears it to null.
        /// </summary>
        public EnterValueDialogView()
        {
            InitializeComponent();
            // the keyboard types into the value's box; its Enter accepts the value, its close key cancels
            DataContextChanged += (s, e) => keyboard.InputElement = (e.NewValue as ViewModels.Dialogs.EnterValueDialogViewModel)?.InputElement;
        }
    }
}
