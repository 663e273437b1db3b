/*
 * Base type whose only member is an integer ID, which defaults to zero.
 */
namespace Seltevik.Online.SelteVik.API
{
    public class ModelBaseAPI
    {
        public int ID { get; set; }

        public ModelBaseAPI() { }
    }
}
