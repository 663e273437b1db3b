/*
 * Base for edges and angles: an identifier that starts empty and can be set only inside this
 * assembly, plus a numeric Value that each subclass maps to its own field.
 */
using System.Xml.Serialization;

namespace Seltevik.Core.Data
{
    public abstract class BasicProfileItem
    {
        protected string _identifier;

        public virtual double Value { get; protected set; }
        public string Identifier
        {
            get => _identifier;
            internal set => _identifier = value;
        }
        public BasicProfileItem()
        {
            _identifier = "";
        }
    }


}
