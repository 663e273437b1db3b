/*
 * Holds the caption and message for an error dialog, with fixed default text when the
 * parameterless constructor is used.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for CorruptProfileDialogView.xaml
    /// </summary>
    public partial class CorruptProfileDialogView : UserControl
    {
        public string Caption { get; }
        public string Message { get; }
        
        public CorruptProfileDialogView()
            : this("Read/Write Error", "Unable to load selected Profile")
        {
            
        }

        /// <summary>
        /// Both values are set before InitializeComponent, so XAML reading them at load already
        /// sees the final text.
        /// </summary>
        public CorruptProfileDialogView(string caption, string eMessage)
        {
            Caption = caption;
            Message = eMessage;
            InitializeComponent();
        }
    }
}
