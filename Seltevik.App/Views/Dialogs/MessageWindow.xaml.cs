/*
 * A dialog window whose button set is chosen through a dependency property. One routed Click
 * handler, added in the constructor, sets DialogResult from a button's Tag when that button comes
 * from the window's own template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Seltevik.App.Core;

namespace Seltevik.App.Views.Dialogs
{
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// The default is Close whenever no button type is set on the window.
        /// </summary>
        public static readonly DependencyProperty DialogButtonsTypeProperty =
            DependencyProperty.Register(nameof(DialogButtonsType), typeof(DialogButtonsType), typeof(MessageWindow), new PropertyMetadata(DialogButtonsType.Close));

        public DialogButtonsType DialogButtonsType
        {
            get => (DialogButtonsType)GetValue(DialogButtonsTypeProperty);
            set => SetValue(DialogButtonsTypeProperty, value);
        }

        public MessageWindow()
        {
            InitializeComponent();
            // Registered on the window itself, so Click events bubbling up from every button
            // inside, template and content alike, reach DialogButton_Click.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(DialogButton_Click));
        }

        // only the buttons of the window's own template close it; the content's buttons pass through
        private void DialogButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && button.TemplatedParent == this)
            {
                // Tag must hold "True" or "False"; bool.Parse ignores case but throws on any other
                // text or on null. Setting DialogResult closes a window opened with ShowDialog.
                DialogResult = bool.Parse((string)button.Tag);
            }
        }
    }
}
