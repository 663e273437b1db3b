/*
 * Login request body that AuthenticationService serializes to JSON: user name, password and app.
 */
using System.ComponentModel.DataAnnotations;

namespace Seltevik.Online.Models
{
    public class AuthenticateModel
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string App { get; set; }
    }
}
