/*
 * Machine identity and version data; OnlineService.Identify queues it for MachineModelAPI
 * conversion, and DatabaseService matches it by Serial using the _id and _rev it inherits.
 */
using Seltevik.Core.Data;
using System;

namespace Seltevik.Online.Models
{
    public class MachineModel : ModelBase
    {
        public string? Customer { get; set; }
        public string? Variant { get; set; }
        public string? PlcVersion { get; set; }
        public string? PlcBuildDate { get; set; }
        public string? SafetyCRC { get; set; }
        public string? HmiVersion { get; set; }
        public string? SoftwareVersion { get; set; }
        public DateTime LastLogon { get; set; }

    }
}
