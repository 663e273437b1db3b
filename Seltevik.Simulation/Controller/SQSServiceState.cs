/*
 * Three states that this service can be in: Init, Idle and Executing.
 */
namespace Seltevik.Simulation.Controller
{
    public enum SQSServiceState
    { 
        Init,
        Idle,
        Executing
    }
}
