/*
 * Loads the toast's layout and gives each instance a new view model of its own as its DataContext.
 */
using System.Windows.Controls;
using Seltevik.App.ViewModels.Controls;

namespace Seltevik.App.Views.Controls
{
    public partial class ProcessInfoMessageToast : UserControl
    {
        public ProcessInfoMessageToast()
        {
            InitializeComponent();
            DataContext = new ProcessInfoMessageToastViewModel();
        }
    }
}
