/*
 * Carries one boolean result, given at construction and still settable.
 */
namespace Seltevik.App.Messages
{
    public class CloseDialogMessage
    {
        public bool Result { get; set; }

        public CloseDialogMessage(bool result)
        {
            Result = result;
        }
    }
}
