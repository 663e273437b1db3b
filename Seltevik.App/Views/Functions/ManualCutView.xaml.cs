/*
 * Only loads the XAML layout of this manual function panel.
 */
using System.Windows.Controls;

namespace Seltevik.App.Views.Functions
{
    public partial class ManualCutView : UserControl
    {
        public ManualCutView()
        {
            InitializeComponent();
        }
    }
}
