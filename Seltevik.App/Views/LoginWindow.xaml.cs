/*
 * Loads the login window layout and gives its on-screen keyboard a reference to this window.
 */
using System.Windows;
using Seltevik.App.ViewModels;

namespace Seltevik.App.Views
{
    public partial class LoginWindow : Window
    {
        public LoginViewModel ViewModel { get; set; }

        public LoginWindow()
        {
            InitializeComponent();
            keyboard.Window = this;
        }
    }
}
