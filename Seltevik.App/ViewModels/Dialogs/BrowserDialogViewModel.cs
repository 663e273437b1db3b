/*
 * Lets the user browse fixed local drives and their folders, and reports the chosen folder's full
 * path through ReturnValue. UpdateDrives runs from the constructor, lists one entry per fixed
 * drive and clears the current folder and breadcrumb. ChangeDirectory replaces the list with a
 * ".." entry plus the readable non-system subfolders, then rebuilds the breadcrumb. SelectItem
 * sends a picked entry either back to the drive list or into ChangeDirectory. It is the only place
 * that sets ReturnValue, so navigating through ChangeDirectoryCommand alone changes the listing
 * but not the result.
 */
using Seltevik.App.Core;
using Seltevik.App.Messages;
using Seltevik.App.ProfileServices;
using Seltevik.App.VirtualKeyboard;
using Seltevik.App.Views.Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace Seltevik.App.ViewModels.Dialogs;

public class BrowserDialogViewModel : DialogViewModel
{
    /// <summary>
    /// Each read builds a new command; the CurrentDirectory and CurrentDirectoryPath setters raise
    /// change notifications under these command names so bindings read them again.
    /// </summary>
    public RelayCommand<DirectoryInfo> ChangeDirectoryCommand => new RelayCommand<DirectoryInfo>(ChangeDirectory);

    public RelayCommand UpdateDrivesCommand => new RelayCommand(UpdateDrives);

    public RelayCommand<FolderItem> SelectItemCommand => new RelayCommand<FolderItem>(SelectItem);

    /// <summary>
    /// A new StorageType is built on every read, so each listed entry gets its own instance.
    /// </summary>
    public StorageType SelectedStorageType => new StorageType() {Description = "Local Drive", Type = Storage.Local};

    private ObservableCollection<FolderItem> _folderItems;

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

    private ObservableCollection<DirectoryInfo> _currentDirectoryPath;

    public ObservableCollection<DirectoryInfo> CurrentDirectoryPath
    {
        get => _currentDirectoryPath;
        set
        {
            if (Equals(_currentDirectoryPath, value)) return;
            _currentDirectoryPath = value;
            RaisePropertyChanged("ChangeDirectoryCommand");
            RaisePropertyChanged("SelectItemCommand");
            RaisePropertyChanged("CurrentDirectoryPath");
        }
    }

    private DirectoryInfo _currentDirectory;

    public DirectoryInfo CurrentDirectory
    {
        get => _currentDirectory;
        set
        {
            if (Equals(_currentDirectory, value)) return;
            _currentDirectory = value;
            RaisePropertyChanged("SelectItemCommand");
            RaisePropertyChanged("CurrentDirectory");
        }
    }

    public BrowserDialogViewModel()
    {
        UpdateDrives();
    }

    private void UpdateDrives()
    {
        var drives = DriveInfo.GetDrives();
        // Only fixed drives are listed; removable, network and optical drives are left out.
        var driveInfos = drives.Where(driveInfo => driveInfo.DriveType == DriveType.Fixed).ToList();
        var folderItems = new ObservableCollection<FolderItem>();

        foreach (var driveInfo in driveInfos)
        {
            // Free space is shown in whole megabytes: 1048576 is 1024 × 1024 and the integer
            // division truncates, so 5,000,000,000 free bytes gives 4768, shown as "4,768 MB free"
            // with N0 grouping in the current culture.
            var folderItem = new FolderItem()
            {
                Description = driveInfo.Name,
                Path = new SerializableDirectoryInfo(driveInfo.RootDirectory),
                Icon = Application.Current.TryFindResource("Icon.Folder") as ImageSource,
                Type = FileType.Folder,
                StorageType = SelectedStorageType,
                Details = $"{driveInfo.TotalFreeSpace / 1048576:N0} MB free"
            };

            folderItems.Add(folderItem);
        }

        FolderItems = folderItems;
        // A null current folder and breadcrumb mark the drive-list state; ReturnValue is left to
        // SelectItem.
        CurrentDirectory = null;
        CurrentDirectoryPath = null;
    }

    private void ChangeDirectory(DirectoryInfo currentDirectory)
    {
        if (currentDirectory == null)
            return;

        // The ".." entry always comes first. At a drive root the folder has no parent, so IsRoot
        // is set and SelectItem returns to the drive list instead of following this entry's Path.
        var folderItems = new ObservableCollection<FolderItem> { new() {
                                                                          Description = "..",
                                                                          IsParent = true,
                                                                          Path = new SerializableDirectoryInfo(currentDirectory.Parent),
                                                                          Icon = Application.Current.TryFindResource("Icon.Folder") as ImageSource,
                                                                          Type = FileType.Folder,
                                                                          IsRoot = currentDirectory.Parent == null,
                                                                          StorageType = SelectedStorageType,
                                                                          Details = "Up one level"
                                                                      } };

        // An exception from listing this folder itself is not caught here and leaves FolderItems,
        // CurrentDirectory and the breadcrumb unchanged, because they are only assigned after the
        // loop; SelectItem swallows it.
        foreach (var directoryInfo in currentDirectory.GetDirectories())
        {
			if (directoryInfo.Attributes.HasFlag(FileAttributes.System))
				continue;

			int directories, files;
            // Counting a subfolder's children doubles as an access check: if either listing throws
            // UnauthorizedAccessException the subfolder is left out, while any other exception
            // ends the whole call.
            try
            {
                directories = directoryInfo.GetDirectories().Length;
                files = directoryInfo.GetFiles().Length;
            }
            catch (UnauthorizedAccessException)
            {
                continue;
            }
            var folderItem = new FolderItem()
            {
                Description = directoryInfo.Name,
                Path = new SerializableDirectoryInfo(directoryInfo),
                Icon = Application.Current.TryFindResource("Icon.Folder") as ImageSource,
                Type = FileType.Folder,
                StorageType = SelectedStorageType,
                IsHidden = directoryInfo.Attributes.HasFlag(FileAttributes.Hidden),
                IsSystem = directoryInfo.Attributes.HasFlag(FileAttributes.System),
                LastModified = directoryInfo.LastWriteTime,
                Details = $"{directories} folders, {files} files",
                FavoriteDetails = directoryInfo.Parent is not null ? directoryInfo.Parent.FullName : ""
            };

            folderItems.Add(folderItem);
        }

        FolderItems = folderItems;
        CurrentDirectory = currentDirectory;
        CurrentDirectoryPath = new ObservableCollection<DirectoryInfo>();

        // The breadcrumb walks Parent upward and inserts each ancestor at index 0, so it runs from
        // the root down and leaves out the current folder: for C:\A\B it holds C:\ then C:\A.
        while (true)
        {
            currentDirectory = currentDirectory.Parent;

            if (currentDirectory == null)
                break;

            CurrentDirectoryPath.Insert(0, currentDirectory);
        }
    }

    /// <summary>
    /// A null item throws inside the try and is ignored like any other failure, in which case
    /// ReturnValue keeps its previous value.
    /// </summary>
    private void SelectItem(FolderItem item)
    {
        try
        {
            if (item.IsRoot)
            {
                UpdateDrives();
                ReturnValue = null;
            }
            else
            {
                ChangeDirectory(item.Path.ToDirectoryInfo());
                ReturnValue = CurrentDirectory.FullName;
            }
        }
        catch (Exception ex)
        {
            // Do nothing
        }
    }
}
