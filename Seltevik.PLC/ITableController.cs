using Seltevik.PLC.Data;
using Seltevik.Simulation.Util;

namespace Seltevik.PLC;

/// <summary>
/// Interface for Table control
/// </summary>
public interface ITableController
{
    /// <summary>
    /// Subscribers get the new state in TableStateChangedEventArgs, while TableState can be read
    /// directly between events.
    /// </summary>
    event EventHandler<TableStateChangedEventArgs> TableStateChanged;

    TableStateData TableState { get; }
    double Position { get; }
    
    /// <summary>
    /// status bit which indicates that the table is retracted
    /// </summary>
    bool TableOut { get; }
    
    /// <summary>
    /// True, if the table is interlock
    /// </summary>
    bool TableInterlocked { get; }

    /// <summary>
    /// Move the table to position
    /// </summary>
    /// <param name="position"></param>
    void MoveOut(double position);
    
    /// <summary>
    /// Move the table back in the machine
    /// </summary>
    void MoveIn();

    /// <summary>
    /// Update the StSetup1DN.tableSplit flag by writing it from HMI
    /// </summary>
    /// <param name="enable"></param>
    void UpdateTableSplit(bool enable);
}
