/*
 * Login reply and user record; AuthenticationService reads its Token list, which the constructor
 * sets to an empty list, and ExpiresIn.
 */
using System;
using System.Collections.Generic;

namespace Seltevik.Online.Models;

public class User
{
    public User()
    {
        Token = new List<AppToken>();
    }

    public int Id { get; set; }

    public string UserName { get; set; } = null!;

    public string? Email { get; set; }

    public string? Password { get; set; }

    public bool IsConfirmed { get; set; }

    public List<AppToken> Token { get; set; }

    public DateTime ExpiresIn { get; set; }

    public virtual ICollection<AppUser> AppUser { get; set; } = new HashSet<AppUser>();
}
