/*
 * Two keyboard messages carry a visibility flag, the keyboard type and an optional target TextBox.
 * One is the general keyboard request and the other is its login counterpart. Only
 * ShowKeyboardMessage has IsEnter, and it is the only property settable after construction.
 */
using System.Windows.Controls;
using Seltevik.App.VirtualKeyboard;

namespace Seltevik.App.Messages
{
    public class ShowKeyboardMessage
    {
        public bool IsKeyboardVisible { get; }
        public TextBox TextBox { get; }
        public VirtualKeyboardType Type { get; }
        public bool IsEnter { get; set; }

        /// <summary>
        /// TextBox defaults to null when the caller gives no target box.
        /// </summary>
        public ShowKeyboardMessage
            (
                bool isVisible,
                VirtualKeyboardType type,
                TextBox textBox = null)
        {
            IsKeyboardVisible = isVisible;
            TextBox = textBox;
            Type = type;
        }

        /// <summary>
        /// This overload leaves TextBox null and Type at its default enum value; only visibility
        /// and IsEnter are set.
        /// </summary>
        public ShowKeyboardMessage(bool isVisible, bool isEnter = false)
        {
            IsKeyboardVisible = isVisible;
            IsEnter = isEnter;
        }
    }

    public class ShowLoginKeyboardMessage
    {
        public bool IsKeyboardVisible { get; }
        public TextBox TextBox { get; }
        public VirtualKeyboardType Type { get; }

        public ShowLoginKeyboardMessage
            (
                bool isVisible,
                VirtualKeyboardType type,
                TextBox textBox = null)
        {
            IsKeyboardVisible = isVisible;
            TextBox = textBox;
            Type = type;
        }

        /// <summary>
        /// Sets visibility only, with TextBox null and Type at its default.
        /// </summary>
        public ShowLoginKeyboardMessage(bool isVisible)
        {
            IsKeyboardVisible = isVisible;
        }
    }
}
