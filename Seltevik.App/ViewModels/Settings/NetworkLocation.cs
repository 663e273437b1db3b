namespace Seltevik.App.ViewModels.Settings
{
    // a network folder searched for profiles, stored encrypted by the network settings
    public class NetworkLocation
    {
        /// <summary>
        /// Folder path as entered; this class does not check it exists.
        /// </summary>
        public string Path { get; set; }
        public bool IsActive { get; set; }
    }
}
