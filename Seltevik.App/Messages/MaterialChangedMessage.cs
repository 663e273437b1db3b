/*
 * Internal message holding a Material reference that only its constructor sets.
 */
using Seltevik.Core.Material;

namespace Seltevik.App.Messages
{
    internal class MaterialChangedMessage
    {
        public Material Material { get; private set; }

        public MaterialChangedMessage(Material material)
        {
            Material = material;
        }
    }
}
