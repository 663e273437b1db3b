/*
 * Loads the settings layout. Its ViewChanged hook is empty, so a view switch does nothing here.
 */
using System.Windows.Controls;
using Seltevik.App.Core;

namespace Seltevik.App.Views
{
    public partial class SettingsView : UserControl, IView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        public void ViewChanged()
        {
        }
    }
}
