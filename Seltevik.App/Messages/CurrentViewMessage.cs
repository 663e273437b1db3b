/*
 * Wraps the IView passed to the constructor in a settable CurrentView property.
 */
using System.Windows;
using System.Windows.Controls;
using Seltevik.App.Core;

namespace Seltevik.App.Messages
{
    public class CurrentViewMessage
    {
        public IView CurrentView { get; set; }

        public CurrentViewMessage(IView view)
        {
            CurrentView = view;
        }
    }
}
