/*
 * Describes a profile storage location with a text description and a Storage kind, and raises
 * property-change notifications through BaseInpcProvider. Icon is derived from Type on every read
 * by looking up a named geometry in the application resources. For that reason the Type setter
 * also raises the Icon change, and the cached icon field is excluded from serialization.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Seltevik.Core;

namespace Seltevik.App.ProfileServices
{
    // Typ reprezentujący lokalizację zapisu profili np. pendrive
    [Serializable]
    public class StorageType : BaseInpcProvider
    {
        private string _description;
        private Storage _storageType;
        /// <summary>
        /// Not serialized because Icon recomputes it on every read.
        /// </summary>
        [NonSerialized] private Geometry _icon; // Geometry jak dla buttona

        public string Description
        {
            get => _description;
            set
            {
                // Ordinal comparison; setting the same text raises no notification.
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public Storage Type
        {
            get => _storageType;
            set
            {
                if (_storageType == value) return;
                _storageType = value;
                // Icon depends only on Type, so bound icons refresh when the kind changes.
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(Type));
            }
        }

        // Do GUI
        public Geometry Icon
        {
            get
            {
                // Each read runs a resource lookup; a missing key or a resource that is not a
                // StreamGeometry yields null.
                switch (Type)
                {
                    case Storage.Local:
                        _icon = Application.Current.TryFindResource("IconGeometry.Storage.Local") as StreamGeometry;
                        break;
                    case Storage.Usb:
                        _icon = Application.Current.TryFindResource("IconGeometry.Storage.Usb") as StreamGeometry;
                        break;
                    case Storage.Cloud:
                        _icon = Application.Current.TryFindResource("IconGeometry.Storage.Cloud") as StreamGeometry;
                        break;
                    case Storage.Network:
                        _icon = Application.Current.TryFindResource("IconGeometry.Storage.Network") as StreamGeometry;
                        break;
                    default:
                        // Any Storage value outside the four handled kinds makes reading Icon
                        // throw.
                        throw new ArgumentOutOfRangeException();
                }

                return _icon;
            }
        }
    }
}
