/*
 * Variables whose values are persisted; DataService stores each under its member name.
 */
namespace Seltevik.App.Core.DataCollection
{
    public enum VariableName
    {
        MachineState = 0
    }
}
