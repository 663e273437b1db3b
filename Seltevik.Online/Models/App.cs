/*
 * An app record: its names, database name, self-registration flag and optional security token,
 * plus the users linked to it through AppUser entries.
 */
using System.Collections.Generic;

namespace Seltevik.Online.Models;

public class App
{ 

    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string ShortName { get; set; } = null!;

    public bool AllowSelfRegister { get; set; }

    public string DbName { get; set; } = null!;

    public string DisplayName { get; set; } = null!;

    public string? SecurityToken { get; set; }

    public virtual ICollection<AppUser> AppUser { get; set; } = new HashSet<AppUser>();
}
