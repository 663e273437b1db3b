/*
 * Names two mechanical design versions, V1 and V2.
 */
namespace Seltevik.Config;

public enum MechDesignVersion
{
    V1,
    V2
}
