/*
 * Loads the dashboard layout. Its ViewChanged hook is empty, so a view switch does nothing here.
 */
using System.Windows.Controls;
using Seltevik.App.Core;

namespace Seltevik.App.Views
{
    public partial class DashboardView : UserControl, IView
    {
        public DashboardView()
        {
            InitializeComponent();
        }

        public void ViewChanged()
        {
        }
    }
}
