/*
 * A dialog control that shows a caption and a message, both fixed when it is constructed; the
 * parameterless constructor supplies default read/write error text.
 */
using System.Windows;
using System.Windows.Controls;
using Seltevik.Localization;

namespace Seltevik.App.Views.Dialogs
{
   public partial class IncorrectPathDialogView : UserControl
   {
      public string Caption { get; }
      public string Message { get; }
    
      public IncorrectPathDialogView() : this("Read/Write Error", "Path is incorrect or doesn't exist"){}
        
      public IncorrectPathDialogView(string caption, string eMessage)
      {
         // Both properties are get-only, so they can only be set here, before InitializeComponent
         // runs.
         Caption = caption;
         Message = eMessage;
         InitializeComponent();
      }
   }
}
