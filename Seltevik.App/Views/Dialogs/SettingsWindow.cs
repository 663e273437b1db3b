namespace Seltevik.App.Views.Dialogs
{
    // the settings dialogs look and close like the message window
    public class SettingsWindow : MessageWindow
    {
    }
}
