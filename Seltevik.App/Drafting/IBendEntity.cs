/*
 * Bend entities carry a settable string ID.
 */
namespace Seltevik.App.Drafting
{
    public interface IBendEntity
    {
        string ID { get; set; }
    }
}
