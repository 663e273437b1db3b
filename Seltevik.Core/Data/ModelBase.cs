/*
 * Base with _id, _rev and Serial strings, empty by default, and Table set to the runtime class
 * name, so a subclass named Order gets "Order".
 */
namespace Seltevik.Core.Data
{
    public class ModelBase
    {
        public string _id { get; set; } = "";
        public string _rev { get; set; } = "";
        public string Table { get; set; } = "";
        public string Serial { get; set; } = "";
        public ModelBase()
        {
            Table = this.GetType().Name;
        }
    }
}
