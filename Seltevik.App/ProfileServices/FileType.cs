/*
 * Tells folder entries apart from file entries.
 */
namespace Seltevik.App.ProfileServices
{
    public enum FileType
    {
        Folder = 0,
        File = 1
    }
}
