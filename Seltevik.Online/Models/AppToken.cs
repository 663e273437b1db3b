/*
 * A per-app token entry of a login reply; AuthenticationService uses only the first entry's Token
 * and ID.
 */
namespace Seltevik.Online.Models
{
    public class AppToken
    {
        public int ID { get; set; }
        public string? App { get; set; }
        public string? Instance { get; set; }
        public string? Token { get; set; }
        public int Role { get; set; }
        public bool IsAdmin { get; set; }
    }
}
