/*
 * One entry of a browsing list, which can load the profile behind it and show that profile's
 * embedded small image. The class is marked serializable. JSON leaves out the icon, the storage
 * type, the extension and the menu flag, and binary serialization skips the icon field. The icon
 * and the options menu flag raise change notifications through the base class.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Seltevik.App.Core;
using Seltevik.Core;
using Newtonsoft.Json;

namespace Seltevik.App.ProfileServices
{
    // an entry of a profile or folder list (recent profiles, browser): the file or folder and its thumbnail
    [Serializable]
    public class FolderItem : BaseInpcProvider
    {
        [NonSerialized] private ImageSource _icon;
        private bool _isOptionsMenuOpen;

        public FileType Type { get; set; }
        public string Description { get; set; }
        public string ShortName { get; set; }
        public SerializableDirectoryInfo Path { get; set; }
        public string FullName { get; set; }
        public string Details { get; set; }
        public string FavoriteDetails { get; set; }
        public bool IsParent { get; set; }
        public bool IsRoot { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSystem { get; set; }
        public bool IsFavorite { get; set; }
        public DateTime LastModified { get; set; }

        [JsonIgnore]
        public StorageType StorageType { get; set; }

        [JsonIgnore]
        public string Extension => FullName == null ? string.Empty : System.IO.Path.GetExtension(FullName);

        [JsonIgnore]
        public ImageSource Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool IsOptionsMenuOpen
        {
            get => _isOptionsMenuOpen;
            set
            {
                // The notification is raised only on a real change.
                if (_isOptionsMenuOpen == value) return;
                _isOptionsMenuOpen = value;
                OnPropertyChanged();
            }
        }

        // reads the profile of the file and shows its small image as icon
        public Profile LoadImage()
        {
            // LoadOnly can return null. In that case, and when there is no small image, the icon
            // is left as it is and the result is still returned.
            var profile = ProfileService.Default.LoadOnly(this);
            if (!string.IsNullOrEmpty(profile?.SmallImage))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the bitmap no longer depends on
                // the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // SmallImage holds Base64 text; text that is not valid Base64 makes
                // FromBase64String throw.
                image.StreamSource = new MemoryStream(Convert.FromBase64String(profile.SmallImage));
                image.EndInit();
                // A frozen image can be used from threads other than the one that created it.
                image.Freeze();
                Icon = image;
            }
            return profile;
        }
    }
}
