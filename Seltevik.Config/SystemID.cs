/*
 * Builds a machine identifier by hashing the computer name and one network hardware address with
 * SHA-256, then shortening the hash to hex text.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Seltevik.Config
{
    /// <summary>
    /// Kennung dieses Rechners (Rechnername und Hardware-Adresse)
    /// </summary>
    public static class SystemID
    {
        public static string GetID()
        {
            // Sorting makes the chosen address independent of adapter order; with no usable
            // adapter, mac is null and adds nothing after the bar.
            string mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0)
                .OrderBy(a => a)
                .FirstOrDefault();
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{Environment.MachineName}|{mac}"));
            // Only the first 16 of the 32 hash bytes are used, giving 32 uppercase hex digits.
            return Convert.ToHexString(hash, 0, 16);
        }
    }
}
