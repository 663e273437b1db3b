/*
 * Shows the table's state and moves the table. One PlcObject holds TableStateData; on each change
 * it raises TableStateChanged with the new value and passes the new Position to the simulation
 * singleton. Moves are sent as CommandTableMove through the PLC's command controller, while the
 * table-split flag is written straight to its own symbol.
 */
using Seltevik.PLC.CLI;
using Seltevik.PLC.Data;
using Seltevik.Simulation.Controller;

namespace Seltevik.PLC;

public class TableController : ITableController
{
    public event EventHandler<TableStateChangedEventArgs> TableStateChanged;

    private readonly PlcObject<TableStateData> _stateData;
    private readonly PlcObject<bool> _tableSplit;

    public TableController()
    {
        _stateData = new PlcObject<TableStateData>("global.Table.StateData", true);
        _stateData.ValueChanged += (s, e) => TableStateChanged?.Invoke(this, new TableStateChangedEventArgs(e.Value));
        // A second handler on the same event gives the simulation each new table position, whether
        // or not anyone listens to TableStateChanged.
        _stateData.ValueChanged += (s, e) => SimulationController.Instance.UpdateValue(ActiveComponents.TablePosition, e.Value.Position);
        _tableSplit = new PlcObject<bool>("global.StSetup1DN.tableSplit");
    }

    public TableStateData TableState => _stateData.Data;
    public double Position => _stateData.Data.Position;
    public bool TableOut => _stateData.Data.TableOut;
    public bool TableInterlocked => _stateData.Data.TableInterlocked;

    public void MoveOut(double position)
    {
        PLC.Instance.Service.CommandController.SendCommand(new CommandTableMove(position));
    }

    /// <summary>
    /// Moving in is sent as a move command to position 0.0.
    /// </summary>
    public void MoveIn()
    {
        PLC.Instance.Service.CommandController.SendCommand(new CommandTableMove(0.0));
    }

    public void UpdateTableSplit(bool enable)
    {
        _tableSplit.Data = enable;
        _tableSplit.Write();
    }
}
