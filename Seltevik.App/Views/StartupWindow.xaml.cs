/*
 * Loads the startup window layout; the ViewModel property is settable, but nothing here assigns
 * it.
 */
using System.Windows;
using Seltevik.App.ViewModels;

namespace Seltevik.App.Views
{
    public partial class StartupWindow : Window
    {
        public StartupViewModel ViewModel { get; set; }

        public StartupWindow()
        {
            InitializeComponent();
        }
    }
}
