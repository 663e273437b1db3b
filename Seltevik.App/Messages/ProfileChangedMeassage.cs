/*
 * A message that names a changed profile by its ID.
 */
namespace Seltevik.App.Messages
{
    public class ProfileChangedMeassage
    {
        public string ID { get; set; }

        public ProfileChangedMeassage(string id)
        {
            ID = id;
        }
    }
}
