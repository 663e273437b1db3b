/*
 * View model of the profile browser. It lists a directory as folder items: an up entry, an add-new
 * entry, the subfolders, then the profile files whose name matches the filter. It also keeps
 * favorites, starting with the local profiles root. Changing Filter lists the current directory
 * again. A successful listing replaces FolderItems and CurrentDirectory and stores the directory
 * as the service's last directory. EditProfile loads a file and switches to the drafting view.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.Config;
using GalaSoft.MvvmLight.Messaging;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace Seltevik.App.ViewModels
{
    public class ProfilesViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared with the lower-cased extension, so ".DXF" matches as well.
        /// </summary>
        private static readonly string[] ProfileExtensions = { ".profile", ".bdx", ".dxf", ".dwg" };

        private readonly ILogger logger = Log.ForContext<ProfilesViewModel>();

        private ObservableCollection<FolderItem> _folderItems = new ObservableCollection<FolderItem>();

        public ObservableCollection<FolderItem> FolderItems
        {
            get => _folderItems;
            set
            {
                if (Equals(_folderItems, value)) return;
                _folderItems = value;
                RaisePropertyChanged("FolderItems");
            }
        }

        public ObservableCollection<FolderItem> Favorites { get; } = new ObservableCollection<FolderItem>();

        private DirectoryInfo _currentDirectory;

        public DirectoryInfo CurrentDirectory
        {
            get => _currentDirectory;
            set
            {
                if (Equals(_currentDirectory, value)) return;
                _currentDirectory = value;
                RaisePropertyChanged("CurrentDirectory");
            }
        }

        private string _filter = string.Empty;

        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter == value) return;
                // Null is stored as empty, which matches every file name.
                _filter = value ?? string.Empty;
                RaisePropertyChanged("Filter");
                ApplyFilter();
            }
        }

        private ImageSource _bubbleImgSource;

        public ImageSource BubbleImgSource
        {
            get => _bubbleImgSource;
            set
            {
                if (Equals(_bubbleImgSource, value)) return;
                _bubbleImgSource = value;
                RaisePropertyChanged("BubbleImgSource");
            }
        }

        public ProfilesViewModel(Profile profile)
        {
            Profile = profile;

            // The configured local folder becomes the first favorite.
            var root = new DirectoryInfo(MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath);
            Favorites.Add(CreateFolderItem(root));
            Favorites[0].IsFavorite = true;

            // Reopens the directory browsed last, or the root when none was stored.
            var start = ProfileService.Default.LastDirectory;
            RefreshDirectory(string.IsNullOrEmpty(start) ? root : new DirectoryInfo(start));
        }

        /// <summary>
        /// Lists the current directory again, keeping only the profiles whose name contains the filter.
        /// </summary>
        public void ApplyFilter()
        {
            if (CurrentDirectory != null)
                RefreshDirectory(CurrentDirectory);
        }

        public void RefreshDirectory(DirectoryInfo directory)
        {
            if (directory == null)
                return;

            try
            {
                // A missing directory is created instead of being reported, for example the local
                // folder on a first start.
                if (!directory.Exists)
                    directory.Create();

                var items = new ObservableCollection<FolderItem>();

                // There is no up entry at a drive root or at any favorite folder. Browsing by ".."
                // stops there, and comparing with SamePath ignores case and a trailing separator.
                if (directory.Parent != null && !Favorites.Any(f => SamePath(f.Path.FullName, directory.FullName)))
                {
                    items.Add(new FolderItem()
                    {
                        Description = "..",
                        IsParent = true,
                        Path = new SerializableDirectoryInfo(directory.Parent),
                        FullName = directory.Parent.FullName,
                        Icon = FolderIcon,
                        Type = FileType.Folder,
                        Details = "Up one level"
                    });
                }

                // The add-new entry has no FullName, so its Extension is empty.
                items.Add(new FolderItem()
                {
                    Description = App.GetLocString("lbl_AddNew"),
                    Path = new SerializableDirectoryInfo(directory),
                    Icon = FolderIcon,
                    Type = FileType.Folder
                });

                // System folders are hidden and the rest are sorted by name.
                foreach (var dir in directory.GetDirectories().Where(d => !d.Attributes.HasFlag(FileAttributes.System)).OrderBy(d => d.Name))
                    items.Add(CreateFolderItem(dir));

                // Only profile extensions are listed, and the file name must contain the filter,
                // ignoring case. For example, filter "rib" keeps "Rib_20.profile".
                foreach (var file in directory.GetFiles()
                             .Where(f => ProfileExtensions.Contains(f.Extension.ToLower()))
                             .Where(f => Path.GetFileNameWithoutExtension(f.Name).Contains(Filter, StringComparison.OrdinalIgnoreCase))
                             .OrderBy(f => f.Name))
                {
                    items.Add(new FolderItem()
                    {
                        Description = Path.GetFileNameWithoutExtension(file.Name),
                        ShortName = Path.GetFileNameWithoutExtension(file.Name),
                        FullName = file.FullName,
                        Path = new SerializableDirectoryInfo(directory),
                        Type = FileType.File,
                        LastModified = file.LastWriteTime,
                        Details = file.LastWriteTime.ToString("g")
                    });
                }

                // These are set only after the whole listing succeeds. An exception leaves the
                // previous listing and directory in place.
                FolderItems = items;
                CurrentDirectory = directory;
                ProfileService.Default.LastDirectory = directory.FullName;
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the view keeps the old state.
                logger.Error(e, "Unable to list {Directory}", directory.FullName);
            }
        }

        /// <summary>
        /// Takes a folder into the favorites, or out of them if it is there.
        /// </summary>
        public void RefreshFavorite(FolderItem item)
        {
            // The match uses the item's Path, ignoring case and trailing separators.
            var favorite = Favorites.FirstOrDefault(f => SamePath(f.Path.FullName, item.Path.FullName));
            if (favorite != null)
            {
                Favorites.Remove(favorite);
                item.IsFavorite = false;
            }
            else
            {
                item.IsFavorite = true;
                Favorites.Add(item);
            }
        }

        public void EditProfile(FolderItem item)
        {
            // Load returns null when the file cannot be loaded; the view then stays unchanged.
            var profile = ProfileService.Default.Load(item);
            if (profile == null)
                return;

            Profile = profile;
            var draftingView = App.InitDraftingView(profile);
            Messenger.Default.Send(new CurrentViewMessage(draftingView));
        }

        /// <summary>
        /// Creates a new folder in the current directory.
        /// </summary>
        public void AddFolder()
        {
            if (CurrentDirectory == null)
                return;

            var name = "New folder";
            var counter = 1;
            // For example, when "New folder" and "New folder (1)" exist, the name becomes "New
            // folder (2)".
            while (Directory.Exists(Path.Combine(CurrentDirectory.FullName, name)))
                name = $"New folder ({counter++})";

            Directory.CreateDirectory(Path.Combine(CurrentDirectory.FullName, name));
            // Listing again shows the new folder.
            RefreshDirectory(CurrentDirectory);
        }

        private static FolderItem CreateFolderItem(DirectoryInfo directory)
        {
            return new FolderItem()
            {
                Description = directory.Name,
                Path = new SerializableDirectoryInfo(directory),
                FullName = directory.FullName,
                Icon = FolderIcon,
                Type = FileType.Folder,
                LastModified = directory.LastWriteTime,
                FavoriteDetails = directory.Parent is not null ? directory.Parent.FullName : ""
            };
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals(Path.TrimEndingDirectorySeparator(a), Path.TrimEndingDirectorySeparator(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looked up on each access; null without an application or without the resource.
        /// </summary>
        private static ImageSource FolderIcon => Application.Current?.TryFindResource("Icon.Folder") as ImageSource;
    }
}
