/*
 * Drawing settings for a profile: a starting direction and a reverse-insert flag, starting at zero
 * and false.
 */
namespace Seltevik.Core.Data
{
    public class DraftingData
    {
        public double DrawingAngle { get; set; }
        public bool ReverseInsert { get; set; }
        public DraftingData()
        {
            DrawingAngle = 0;
            ReverseInsert = false;
        }
        
    }
}
