/*
 * Loads the XAML layout of this manual function panel; there is no logic.
 */
using System.Windows.Controls;

namespace Seltevik.App.Views.Functions
{
    public partial class ManualClampingView : UserControl
    {
        public ManualClampingView()
        {
            InitializeComponent();
        }
    }
}
