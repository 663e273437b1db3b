/*
 * Builds the key grid in code: one horizontal row per character string, then a bottom row of wide
 * keys. Every key shares a single click handler that dispatches on the VirtualKeyType stored in
 * the key's Tag. Keys cannot take focus, so the text box that had focus keeps it and receives the
 * typed text. InputElement serves as the fallback target when no text box has focus. UpdateLang
 * must run again whenever the culture changes, so that the decimal key shows the current
 * separator.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Seltevik.App.Messages;

namespace Seltevik.App.VirtualKeyboard
{
    // On-screen keyboard: types into the focused text box; Enter and Close hide it through ShowKeyboardMessage.
    public partial class VirtualKeyboard : UserControl
    {
        /// <summary>
        /// Rows are added top-down in this order. The separator and backspace keys are appended to
        /// the last of these rows.
        /// </summary>
        private static readonly string[] CharacterRows = { "1234567890", "qwertyuiop", "asdfghjkl-", "zxcvbnm" };

        private Button decimalSeparatorKey;

        public Window Window { get; set; }

        // the text box typed into when none has the focus
        public TextBox InputElement { get; set; }

        public VirtualKeyboard()
        {
            InitializeComponent();

            foreach (var row in CharacterRows)
            {
                var panel = AddRow();
                foreach (var c in row)
                {
                    AddKey(panel, c.ToString(), VirtualKeyType.Character);
                }
            }

            // The bottom row has not been added yet at this point, so the last child is the
            // "zxcvbnm" row.
            var lastRow = (StackPanel)KeyRows.Children[KeyRows.Children.Count - 1];
            // The reference is kept so that UpdateLang can relabel this key later.
            decimalSeparatorKey = AddKey(lastRow, ".", VirtualKeyType.DecimalSeparator);
            AddKey(lastRow, "\u232B", VirtualKeyType.Backspace);

            var bottomRow = AddRow();
            // These MinWidth values replace the 56 set by AddKey, which widens Space and Enter.
            AddKey(bottomRow, "Space", VirtualKeyType.Spacebar).MinWidth = 240;
            AddKey(bottomRow, "Enter", VirtualKeyType.Enter).MinWidth = 100;
            AddKey(bottomRow, "X", VirtualKeyType.Close);

            UpdateLang();
        }

        public void UpdateLang()
        {
            // The label follows the current culture, for example "." for en-US and "," for de-DE.
            // The key types its label, so it always inserts the separator shown.
            decimalSeparatorKey.Content = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        public void CloseKeyboard()
        {
            Messenger.Default.Send(new ShowKeyboardMessage(false));
        }

        private StackPanel AddRow()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            KeyRows.Children.Add(panel);
            return panel;
        }

        private Button AddKey(StackPanel row, string text, VirtualKeyType type)
        {
            // Focusable = false keeps a click from taking the focus away from the text box.
            // Without it, Keyboard.FocusedElement would be the button and typing would go to
            // InputElement.
            var key = new Button { Content = text, Tag = type, Focusable = false, MinWidth = 56, MinHeight = 56, Margin = new Thickness(2) };
            key.Click += Key_Click;
            row.Children.Add(key);
            return key;
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            var key = (Button)sender;
            // The focused TextBox wins. If nothing or a non-TextBox has focus, InputElement is
            // used, and it may itself be null.
            var textBox = Keyboard.FocusedElement as TextBox ?? InputElement;

            switch ((VirtualKeyType)key.Tag)
            {
                case VirtualKeyType.Character:
                case VirtualKeyType.DecimalSeparator:
                    Insert(textBox, (string)key.Content);
                    break;
                case VirtualKeyType.Spacebar:
                    Insert(textBox, " ");
                    break;
                case VirtualKeyType.Backspace:
                    if (textBox != null)
                    {
                        // With no selection, the character before the caret is selected and then
                        // deleted. For example, with "abc" and the caret at 3, index 2 is removed,
                        // leaving "ab". At caret 0 the selection stays empty, so nothing is
                        // removed.
                        if (textBox.SelectionLength == 0 && textBox.CaretIndex > 0)
                        {
                            textBox.Select(textBox.CaretIndex - 1, 1);
                        }
                        textBox.SelectedText = "";
                    }
                    break;
                case VirtualKeyType.Enter:
                    // TextBox.Text bindings update on LostFocus by default. Because the keys never
                    // take focus, the value is pushed to the source explicitly before the keyboard
                    // is hidden.
                    textBox?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    Messenger.Default.Send(new ShowKeyboardMessage(false, true));
                    break;
                case VirtualKeyType.Close:
                    CloseKeyboard();
                    break;
            }
        }

        private static void Insert(TextBox textBox, string text)
        {
            if (textBox == null || textBox.IsReadOnly)
            {
                return;
            }

            textBox.SelectedText = text;
            // Setting SelectedText leaves the inserted text selected, so the caret is moved to its
            // end. For example, inserting "c" into "ab" with the caret at 2 gives start 2 and
            // length 1, which puts the caret at 3.
            textBox.CaretIndex = textBox.SelectionStart + textBox.SelectionLength;
        }
    }
}
