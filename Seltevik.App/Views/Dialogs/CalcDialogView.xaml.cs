/*
 * Code-behind for a dialog window: once InitializeComponent has built the XAML content, the
 * constructor assigns the window itself to vk's Window property.
 */
using Seltevik.App.VirtualKeyboard;
using System.Windows;
using System.Windows.Controls;

namespace Seltevik.App.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for CalcDialogView.xaml
    /// </summary>
    public partial class CalcDialogView: Window
    {

        public CalcDialogView()
        {
            InitializeComponent();       
            vk.Window= this;                
        }

        public void setText()
        {
          
        }

    }
}
