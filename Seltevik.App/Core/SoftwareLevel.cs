/*
 * Four software levels, numbered from Beginner up to Guru.
 */
namespace Seltevik.App.Core
{
    public enum SoftwareLevel
    {
        Beginner = 0,
        Advanced = 1,
        Expert = 2,
        Guru = 3
    }
}
