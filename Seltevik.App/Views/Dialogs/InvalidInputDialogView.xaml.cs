/*
 * Holds a caption and message given at construction. They are assigned before InitializeComponent
 * builds the layout and are read-only afterwards.
 */
using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    public partial class InvalidInputDialogView : UserControl
    {
        public string Caption { get; }
        public string Message { get; }

        public InvalidInputDialogView(string caption, string message)
        {
            Caption = caption;
            Message = message;
            InitializeComponent();
        }
    }
}
