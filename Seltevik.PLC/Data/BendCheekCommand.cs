/*
 * Ten cheek commands whose values follow declaration order from 0, so reordering them changes
 * their numbers.
 */
namespace Seltevik.PLC.Data;

public enum BendCheekCommand
{
    CamIn,
    CamOut,
    Home,
    MoveStart,
    GearIn,
    GearOut,
    RefAxis,
    StoreRef,
    BendUp,
    BendDown
}
