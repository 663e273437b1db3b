/*
 * Holds one device's address, name, state, product code and software and hardware versions as
 * plain auto-properties. It raises no change notification and is internal to its assembly.
 */
namespace Seltevik.App.ViewModels.Settings
{
    class DeviceStateViewModel
    {
        public ushort Addr { get; set; }

        public string Name { get; set; }

        public string State { get; set; }

        public uint ProductCode { get; set; }

        public string SoftwareVersion { get; set; }

        public string HardwareVersion { get; set; }

    }
}
