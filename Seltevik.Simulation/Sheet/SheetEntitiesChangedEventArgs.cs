/*
 * Event data holding a list copy of the changed entities and an Added flag, true by default.
 */
using devDept.Eyeshot.Entities;

namespace Seltevik.Simulation.Sheet;

public class SheetEntitiesChangedEventArgs : EventArgs
{
    public List<Entity> Entities { get; private set; }

    public SheetSegment Segment { get; private set; }

    public bool Added { get; private set; }

    public SheetEntitiesChangedEventArgs(IEnumerable<Entity> entities, bool add = true)
    {
        Entities = new List<Entity>();
        Entities.AddRange(entities);
        Added = add;
    }
}
