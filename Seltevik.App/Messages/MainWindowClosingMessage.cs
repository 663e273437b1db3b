/*
 * Has no data; the message type alone is the signal.
 */
namespace Seltevik.App.Messages
{
    public class MainWindowClosingMessage
    {
        public MainWindowClosingMessage()
        {
                
        }
    }
}
