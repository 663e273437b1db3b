/*
 * Each Enter key release sends the input field's text to the view model, then clears and refocuses
 * the field for the next entry.
 */
using System.Windows.Input;
using Seltevik.App.ViewModels.Dialogs;

namespace Seltevik.App.Views.Dialogs
{
    public partial class ScanProfileDialogView 
    {
        private bool firstKey = true;
        public ScanProfileDialogView()
        {
            InitializeComponent();
            inputField.Focus();
        }

        private void inputField_KeyUp(object sender, KeyEventArgs e)
        {
            // DataContext must be a ScanProfileDialogViewModel here, or the cast throws.
            if (e.Key == Key.Enter)
            {
                ((ScanProfileDialogViewModel)this.DataContext).OnEnter(inputField.Text);
                inputField.Text = "";
                inputField.Focus();
            }
        }
    }
}
