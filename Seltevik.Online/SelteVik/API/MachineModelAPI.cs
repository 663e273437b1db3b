/*
 * Holds a machine's identity and version details on top of the inherited ID; the copying
 * constructor fills them from a MachineModel and stamps the current time as the last logon.
 */
using Seltevik.Online.Models;
using System;

namespace Seltevik.Online.SelteVik.API
{
    public class MachineModelAPI : ModelBaseAPI
    {
        public long LastLogon { get; set; }

        public string SystemID { get; set; } = string.Empty;

        public string Serial { get; set; } = string.Empty;

        public string Customer { get; set; } = string.Empty;

        public string Variant { get; set; } = string.Empty;

        public string PlcVersion { get; set; } = string.Empty;

        public string PlcBuildDate { get; set; } = string.Empty;

        public string SafetyCRC { get; set; } = string.Empty;

        public string HmiVersion { get; set; } = string.Empty;

        public string SoftwareVersion { get; set; } = string.Empty;

        public MachineModelAPI() { }

        /// <summary>
        /// Copies eight fields from the source, so SystemID keeps its empty-string default and the
        /// inherited ID stays zero; a null source throws on the first read.
        /// </summary>
        public MachineModelAPI(MachineModel machineModel)
        {
            Customer = machineModel.Customer;
            Variant = machineModel.Variant;
            PlcVersion = machineModel.PlcVersion;
            PlcBuildDate = machineModel.PlcBuildDate;
            SafetyCRC = machineModel.SafetyCRC;
            HmiVersion = machineModel.HmiVersion;
            SoftwareVersion = machineModel.SoftwareVersion;
            Serial = machineModel.Serial;
            // Whole seconds since the Unix epoch, so any fraction is dropped; for example, 1.5
            // seconds after the epoch gives 1.
            LastLogon = DateTimeOffset.Now.ToUnixTimeSeconds();
        }
    }
}
