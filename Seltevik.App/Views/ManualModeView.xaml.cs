/*
 * Loads the manual mode layout. Its ViewChanged hook is empty, so a view switch does nothing here.
 */
using System.Windows.Controls;
using Seltevik.App.Core;

namespace Seltevik.App.Views
{
    public partial class ManualModeView : UserControl, IView
    {
        public ManualModeView()
        {
            InitializeComponent();
        }

        public void ViewChanged()
        {
        }
    }
}
