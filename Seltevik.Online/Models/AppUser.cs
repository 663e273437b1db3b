namespace Seltevik.Online.Models;

/// <summary>
/// joined table of users to the apps
/// </summary>
public class AppUser
{
    public int Id { get; set; }

    /// <summary>
    /// AppId and UserId pair with the App and User navigation properties.
    /// </summary>
    public int AppId { get; set; }

    public int UserId { get; set; }

    public int Role { get; set; }

    public bool IsAdmin { get; set; }
    public virtual App App { get; set; }
    public virtual User User { get; set; }

}
