/*
 * Empty base type from which bending constraints such as BendContraint derive.
 */
namespace Seltevik.Core.Data
{
    public class DraftingContraint
    {
        public DraftingContraint()
        {
        }

    }
}
