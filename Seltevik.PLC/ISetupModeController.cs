using Seltevik.Simulation.Util;

namespace Seltevik.PLC;

/// <summary>
/// Interface for the PLC setup mode controller
/// </summary>
public interface ISetupModeController
{
    /// <summary>
    /// Set or reset setup mode
    /// </summary>
    public bool Enable { set; get; }
    
    /// <summary>
    /// Gets the current selected cheek
    /// </summary>
    public CheekEnum SelectedCheek { get; }
    
    /// <summary>
    /// Selects the cheek that should be moved
    /// </summary>
    public void SelectCheek(CheekEnum cheek);
    
    /// <summary>
    /// Gets the current selected axis group
    /// </summary>
    public AxisGroupEnum SelectedAxisGroup { get; }
    
    /// <summary>
    /// Selects the axis group that should be moved
    /// </summary>
    public void SelectAxisGroup(AxisGroupEnum axisGroup);
    
    /// <summary>
    /// Reference the selected axes
    /// </summary>
    public bool DoReference { set; get; }
    
    /// <summary>
    /// Set the feedback position of the wedge and bend axes
    /// </summary>
    /// <param name="wedge">wedge position</param>
    /// <param name="bend">bend position</param>
    void SetReferencePosition(double wedge, double bend);

    /// <summary>
    /// Sets maximum absolute offset between bend and wedge axes
    /// </summary>
    /// <param name="offset">offset in mm</param>
    void SetMaxOffset(double offset);

    /// <summary>
    /// Sets true if single axis is enabled
    /// </summary>
    public bool EnableSingleAxis { get; set; }
    
    /// <summary>
    /// Sets the single axis
    /// </summary>
    public short Axis { get; set; }

    /// <summary>
    /// It is raised with plain EventArgs, so handlers learn nothing about which setting changed and
    /// must read the properties again.
    /// </summary>
    event EventHandler DataChanged;
}
