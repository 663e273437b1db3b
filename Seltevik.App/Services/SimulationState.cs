/*
 * States of a simulation, numbered from Created through Finalizing.
 */
namespace Seltevik.App.Services
{
    public enum SimulationState
    {
        Created = 0,
        Loading = 1,
        Executing = 2,
        Finalizing = 3
    }
}
