/*
 * Holds the ok flag, id and rev that a document POST reply is read into.
 */
namespace Seltevik.Online.Models
{
    public class AddDocResponse
    {
        public bool ok { get; set; }
        public string id { get; set; }
        public string rev { get; set; }
    }
}
