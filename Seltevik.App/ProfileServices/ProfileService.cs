/*
 * Manages profile files and the list of recently used profiles through one shared instance.
 * Loading, creating, cloning, renaming or importing a profile sets CurrentProfile and
 * CurrentProfileReference together. LastDirectory, set by loads and imports, decides which folder
 * new references and saves point to. Saving writes an exported .profex file and a JSON .profile
 * file, then moves the current reference to the top of the recent list. That list is stored as
 * JSON in the user config folder and read once at construction, with an older binary file as
 * fallback. Deletion goes through the Windows shell with undo allowed, and also removes the
 * recent-list entry and the matching .profex file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Seltevik.App.Core;
using Newtonsoft.Json;
using Seltevik.App.Services;
using System.Runtime.Serialization.Formatters.Binary;
using Seltevik.App.ViewModels;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;

namespace Seltevik.App.ProfileServices
{
    /// <summary>
    /// Its constructor is private, so Default is the only instance, and its state is shared by
    /// every caller. Operations report failures through DialogService dialogs or ignore them,
    /// rather than throwing to the caller.
    /// </summary>
    public class ProfileService
    {
        #region Consts

        /// <summary>
        /// Older recent-list file, written with BinaryFormatter. It is read only when the JSON file
        /// named below is absent, and it is never written.
        /// </summary>
        private const string recentsFileName  = "Recents.settings";
        /// <summary>
        /// Current recent-list file, stored as JSON with type names. Both loading and saving use
        /// this file.
        /// </summary>
        private const string recentsFileName2 = "Recents.profiles";

        /// <summary>
        /// AddRecentProfile trims the list from the end until it holds at most this many entries.
        /// </summary>
        private const int RecentListMaxLength = 15;

        #endregion

        #region Properties
        /// <summary>
        /// Built on first access of the class, and that build reads the recent list from disk.
        /// </summary>
        public static ProfileService Default { get; } = new ProfileService();

        /// <summary>
        /// Ordered with the most recent entry first, and bound for change notification through
        /// ObservableCollection. LoadRecentSettingFile may replace the instance with the one it
        /// deserializes.
        /// </summary>
        public ObservableCollection<FolderItem> RecentProfiles { get; private set; }

        
        /// <summary>
        /// Points to the file of CurrentProfile. Save adds this reference to the recent list, and
        /// Move and Rename update its path fields in place.
        /// </summary>
        public FolderItem CurrentProfileReference { get; set; }
        
        public Profile CurrentProfile { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// Folder taken from the user config path. Both recent-list file names are combined with
        /// it.
        /// </summary>
        private string DefaultSettingsLocation { get; }

        private string RecentsSettingFileName { get; }
        private string RecentsSettingFileName2 { get; }

        /// <summary>
        /// Folder of the last loaded or imported profile. When set, it comes before the configured
        /// local profiles folder in CreateProfileReference and Save.
        /// </summary>
        public String LastDirectory { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The recent list is read here, once. Nothing reloads it later, so later changes are made
        /// only to the in-memory list and written back with SaveRecentSettingFile.
        /// </summary>
        private ProfileService()
        {
            DefaultSettingsLocation = Seltevik.Config.PathSettings.UserConfigPath;
            RecentsSettingFileName = Path.Combine(DefaultSettingsLocation, recentsFileName);
            RecentsSettingFileName2 = Path.Combine(DefaultSettingsLocation, recentsFileName2);


            RecentProfiles = new ObservableCollection<FolderItem>();
            // Runs after the empty collection is created, so RecentProfiles stays empty but
            // non-null when neither settings file exists.
            LoadRecentSettingFile();

            // Deletes *.profilex files in C:\Temp that were last written more than ten days ago.
            // Any error, such as a missing folder or a locked file, is swallowed and ends the
            // cleanup.
            try
            {
                string[] oldOpenFiles = Directory.GetFiles("C:\\Temp", "*.profilex");
                // ToList runs the whole filter before any delete, so a failing delete stops the
                // remaining deletes.
                oldOpenFiles.Select(f => new FileInfo(f)).Where(f => f.LastWriteTime < DateTime.Now.AddDays(-10)).ToList().ForEach(f => f.Delete());
            }
            catch { }
        }

        #endregion

        #region Private and Internal Methods

        /// <summary>
        /// Change the current profile
        /// </summary>
        /// <param name="profile">The profile</param>
        /// <param name="reference">The link to file location</param>
        void ChangeCurrentProfile(Profile profile, FolderItem reference)
        {
            CurrentProfile = profile;
            CurrentProfileReference = reference;
        }

        /// <summary>
        /// create reference for current profile from a loaded profile
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        FolderItem CreateProfileReference(Profile profile)
        {
            // Uses LastDirectory when set, otherwise the configured local profiles folder. For
            // example, LastDirectory "D:\P" and profile name "Bracket" give FullName
            // "D:\P\Bracket.profile". The file does not need to exist.
            string path = LastDirectory == null ? Config.MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath : LastDirectory;

            // The reference is built only from the name and the folder. It is not added to the
            // recent list here; that happens when Save runs with it as the current reference.
            FolderItem current = new FolderItem()
            {
                Type = FileType.File,
                Description = profile.ProfileName,
                Path = new SerializableDirectoryInfo(new DirectoryInfo(path)),
                FullName = Path.Combine(path, profile.ProfileName + ".profile")
            };
            return current;
        }

        /// <summary>
        /// get a profile reference to be the first profile of the list
        /// </summary>
        /// <param name="profile"></param>
        void BringProfileToFront(FolderItem profile)
        {
            //find the profile element in recent list
            var prof = RecentProfiles.FirstOrDefault(item => item == profile || item.FullName == profile.FullName);
            //check if the profile is in the recent list and it is not the first element
            if (prof != null && prof != RecentProfiles[0])
            {
                //remove it and insert into the first element
                RecentProfiles.Remove(prof);
                // Matching is by instance or by FullName, so a new FolderItem for the same file
                // also moves the existing entry. Nothing is saved when the entry is missing or
                // already first.
                RecentProfiles.Insert(0, prof);
                SaveRecentSettingFile();
            }
        }

        /// <summary>
        /// Add a profile in the recent list
        /// </summary>
        /// <param name="newProfile">The profile to add</param>
        void AddRecentProfile(FolderItem newProfile)
        {
            // Removes every entry with the same FullName, so a file appears at most once after the
            // insert below.
            var overload = RecentProfiles.Where(p => p.FullName == newProfile.FullName).ToArray();
            foreach (FolderItem p in overload)
            {
                RecentProfiles.Remove(p);
            }
            // Loads the icon only when missing, so entries restored from disk or already shown
            // keep the icon they have.
            if (newProfile.Icon == null) newProfile.LoadImage();
            // New entries go first. For example, with 15 entries and a new file, the list briefly
            // holds 16 and the oldest one at the end is dropped.
            RecentProfiles.Insert(0, newProfile);
            while (RecentProfiles.Count > RecentListMaxLength) RecentProfiles.RemoveAt(RecentProfiles.Count - 1);
            // Every change made through this method rewrites the whole JSON list at once.
            SaveRecentSettingFile();
        }

        /// <summary>
        /// Load the recent profile list from settings file.
        /// </summary>
        void LoadRecentSettingFile()
        {
            // The JSON file takes priority. The binary file is read only when the JSON file does
            // not exist, and the JSON file is written on the next save.
            if (File.Exists(RecentsSettingFileName2))
            {
                try
                {
                    string settingsFile = Path.Combine(DefaultSettingsLocation, recentsFileName2);

                    using (StreamReader sr = File.OpenText(settingsFile))
                    {
                        JsonSerializer deserializer = new JsonSerializer
                        {
                            Culture = CultureInfo.InvariantCulture,
                            TypeNameHandling = TypeNameHandling.All
                        };
                        deserializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
                        // Replaces the collection created in the constructor with the deserialized
                        // one. TypeNameHandling.All matches what SaveRecentSettingFile writes.
                        RecentProfiles = deserializer.Deserialize<ObservableCollection<FolderItem>>(new JsonTextReader(sr));
                        // Rebuilds each Path from the directory of FullName rather than keeping
                        // the stored folder snapshot, so the folder attributes are read fresh at
                        // startup.
                        RecentProfiles.ToList().ForEach(p => p.Path = new SerializableDirectoryInfo(new DirectoryInfo(Path.GetDirectoryName(p.FullName))));
                    }
                }
                catch (Exception e)
                {
                    // On any read or parse error the user is told, and the file is deleted so the
                    // next start does not fail again. The recent list then stays as it was before
                    // this read.
                    DialogService.ShowDialog("Unable to read Recent Profiles list", new Views.Dialogs.IncorrectPathDialogView("Try to delete file " + RecentsSettingFileName2, e.Message));
                    File.Delete(RecentsSettingFileName2);
                }
            }
            else if (File.Exists(RecentsSettingFileName))
            {
                try
                {
                    // The binder is given two namespace names and is used for resolving the types
                    // stored in the older binary file.
                    var formatter = new BinaryFormatter()
                    {
                        Binder = new VersionDeserializer("Seltevik.App.Core", "Seltevik.App.ProfileServices")
                    };
                    // OpenOrCreate never runs into a missing file here, because File.Exists was
                    // checked just before.
                    using (var fs = new FileStream(RecentsSettingFileName, FileMode.OpenOrCreate))
                    {
                        RecentProfiles = formatter.Deserialize(fs) as ObservableCollection<FolderItem>;
                    }

                    // Same rebuilding of Path from FullName as in the JSON branch, so both formats
                    // give the same in-memory shape.
                    RecentProfiles.ToList().ForEach(p => p.Path = new SerializableDirectoryInfo(new DirectoryInfo(Path.GetDirectoryName(p.FullName))));
                }
                catch (Exception e)
                {
                    // As in the JSON branch, the failing binary file is deleted after the dialog.
                    DialogService.ShowDialog("Unable to read Recent Profiles list", new Views.Dialogs.IncorrectPathDialogView("Try to delete file " + RecentsSettingFileName, e.Message));
                    File.Delete(RecentsSettingFileName);
                }
            }
        }

        /// <summary>
        /// Store the recent profile list into settings file.
        /// </summary>
        void SaveRecentSettingFile()
        {
            // Settings match the Save method's profile serializer. Null values are omitted, and
            // type names are written for LoadRecentSettingFile to read back.
            try
            {
                JsonSerializer serializer = new JsonSerializer
                {
                    DefaultValueHandling = DefaultValueHandling.Include,
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.All,
                    Culture = CultureInfo.InvariantCulture
                };
                serializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());

                // Always writes the JSON file name, so any binary recent file stays unused once
                // this file exists.
                string settingsFile = Path.Combine(DefaultSettingsLocation, recentsFileName2);

                // StreamWriter truncates or creates the file, so the file holds only the current
                // list.
                using (StreamWriter sw = new StreamWriter(settingsFile))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, RecentProfiles);
                }
            }
            catch (Exception e)
            {
                // A failed write leaves the in-memory list unchanged and only shows a dialog.
                DialogService.ShowDialog(App.GetLocString("txt_ReadWriteError"), new Views.Dialogs.IncorrectPathDialogView("Unable to save Recent Profiles list", e.Message));
            }
        }

        /// <summary>
        /// remove profile from recent list
        /// </summary>
        /// <param name="name">name of the profile</param>
        void RemoveRecentProfile(string name)
        {
            try
            {
                // Removes the first entry with that FullName. When none matches, Remove gets null
                // and nothing changes. The change stays in memory until SaveRecentSettingFile runs
                // again.
                RecentProfiles.Remove(RecentProfiles.Where(p => p.FullName == name).FirstOrDefault());
            }
            catch { }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Create a new profile
        /// </summary>
        /// <returns></returns>
        public Profile Create()
        {
            // The name includes a timestamp down to the second, for example Profil_ followed by
            // yyyyMMddHHmmss. Nothing is written to disk until Save is called.
            Profile profile = new Profile($"Profil_{DateTime.Now.ToString("yyyyMMddHHmmss")}");
           
            // The same PlcVersion value is stamped again by Save before it writes.
            profile.BendSetup.PlcVersion = "1.53";
            ChangeCurrentProfile(profile, CreateProfileReference(profile));
            return profile;
        }

        /// <summary>
        /// Clone a profile
        /// </summary>
        /// <param name="origin">The profile to clone</param>
        /// <param name="cloneName">Name of the clone</param>
        /// <returns>The clone of the profile</returns>
        public Profile Clone(Profile origin, string cloneName = null)
        {
            // CloneObject copies only writable public properties, so properties that hold objects
            // are shared between origin and clone.
            Profile profile = (Profile)CloneObject(origin);
            if (string.IsNullOrWhiteSpace(cloneName))
                profile.SetProfileName(profile.ProfileName + "_copy");
            else
                profile.SetProfileName(cloneName);
            // Save runs while CurrentProfileReference still points at the previous profile. The
            // clone's own reference is set only afterwards. The save folder follows Save's rules:
            // LastDirectory or the configured folder.
            Save(profile);
            ChangeCurrentProfile(profile, CreateProfileReference(profile));
            return profile;
        }

        /// <summary>
        /// Rename the current profile file to the name of the given profile
        /// </summary>
        /// <param name="profile">the profile with its new name</param>
        /// <returns></returns>
        public Profile Rename(Profile profile)
        {
            try
            {
                // Without a current reference there is no file to rename, so null is returned and
                // nothing changes.
                if (CurrentProfileReference == null) return null;
                // The profile stays in its current folder. Only the file name changes to the new
                // ProfileName plus .profile.
                string path = CurrentProfileReference.Path.FullName;

                // Removed by instance, because its FullName is about to change. Save below can add
                // the same object back to the list.
                if (RecentProfiles.Contains(CurrentProfileReference))
                    RecentProfiles.Remove(CurrentProfileReference);

                // A profile that was never saved has no file, so only the Save below creates one
                // under the new name.
                if (File.Exists(CurrentProfileReference.FullName))
                {
                    File.Move(CurrentProfileReference.FullName, Path.Combine(path,profile.ProfileName + ".profile"));
                }
                // Passing the folder explicitly keeps the save in the same folder even when
                // LastDirectory differs. Save can return early without writing when the checksums
                // show no change and the moved file exists.
                Save(profile, path);

                // Updates the same FolderItem object in place, so any recent-list entry holding
                // this instance shows the new name.
                CurrentProfileReference.Description = profile.ProfileName;
                CurrentProfileReference.Path = new SerializableDirectoryInfo(new DirectoryInfo(path));
                CurrentProfileReference.FullName = Path.Combine(path, profile.ProfileName + ".profile");
                CurrentProfileReference.ShortName = profile.ProfileName;
                CurrentProfile = profile;
            }
            catch (Exception e)
            {
                DialogService.ShowDialog(e.Message, new Views.Dialogs.IncorrectPathDialogView());
            }

            return profile;
        }

        /// <summary>
        /// Move a file to another path
        /// </summary>
        /// <param name="sourceFile">source path file</param>
        /// <param name="targetFile">target path file</param>
        public void Move(string sourceFile, string targetFile)
        {
            try
            {
                bool isCurrent = false;
                // Compared by exact string before moving, because the reference must be updated
                // only when the moved file is the one that is open.
                if (CurrentProfileReference != null && sourceFile == CurrentProfileReference.FullName)
                {
                    isCurrent = true;
                }

                // An existing target is deleted first, so the move replaces it.
                if (File.Exists(targetFile)) File.Delete(targetFile);

                FileInfo fi = new FileInfo(targetFile);
                // Creates missing parent folders, so a move into a new subfolder works.
                if (!fi.Directory.Exists)
                {
                    System.IO.Directory.CreateDirectory(fi.Directory.FullName);
                }

                // Any failure here or earlier is swallowed by the empty catch. The reference is
                // then left unchanged.
                File.Move(sourceFile, targetFile);

                // Only the path fields change. The recent list is not updated here.
                if (isCurrent)
                {
                    CurrentProfileReference.Path = new SerializableDirectoryInfo(new DirectoryInfo(Path.GetDirectoryName(targetFile)));
                    CurrentProfileReference.FullName = targetFile;
                }
            }
            catch { }
        }
        /// <summary>
        /// Load profile from bendex file
        /// </summary>
        /// <param name="file">The selected profile</param>
        private Profile LoadBendex(FolderItem file)
        {
            // The whole file is read as XML text. A parse error is thrown to Load or LoadOnly,
            // which handle it.
            string fileContent = File.ReadAllText(file.FullName);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(fileContent);

            // The XML is turned into a Profex object first, and Profile.FromProfex builds the
            // profile from that.
            var profex = Seltevik.Core.Data.profex.Profex.FromBendex(doc);

            return Profile.FromProfex(profex);
        }

        /// <summary>
        /// Load profile from dxf file
        /// </summary>
        /// <param name="file">The selected profile</param>
        private Profile LoadDxf(FolderItem file)
        {
            // No geometry is read here. The profile gets only a name taken from the reference
            // Description, an import flag, and a 300 by 300 preview.
            Profile p = new Profile();
            
            p.ProfileName = file.Description;
            p.IsImport = true;
         
            // .dwg files also come through this method and are passed to the same DXF-to-bitmap
            // call.
            p.SmallImage = CadService.Default.DxfToBitmap(file.FullName, 300, 300);

            return p;
        }

        /// <summary>
        /// Load a profile and make it the current profile
        /// </summary>
        /// <param name="file">link to the profile file to load</param>
        /// <returns>the loaded profile</returns>
        public Profile Load(FolderItem file)
        {
            try
            {
                // The file type is chosen by extension without regard to case. Anything that is
                // not .bdx, .dxf or .dwg is read as a JSON profile.
                if (file.FullName.ToLower().EndsWith(".bdx"))
                {
                    var profile = LoadBendex(file);

                    // LastDirectory is set before CreateProfileReference, so the new reference
                    // points to a .profile file named after the profile in the .bdx file's folder.
                    LastDirectory = file.Path.FullName;
                    ChangeCurrentProfile(profile, CreateProfileReference(profile));

                    return profile;
                }
                else if (file.FullName.ToLower().EndsWith(".dxf") || file.FullName.ToLower().EndsWith(".dwg"))
                {
                    // DXF and DWG imports return a profile without changing the current profile,
                    // LastDirectory or the recent list. SwitchToImportedProfile does that later.
                    var profile = LoadDxf(file);

                    return profile;
                }
                else
                {
                    // This branch and LoadOnly use the same serializer settings, including the
                    // ProfileSerializationBinder that resolves the type names written by Save.
                    using (StreamReader sr = File.OpenText(file.FullName))
                    {
                        JsonSerializer deserializer = new JsonSerializer
                        {
                            Culture = CultureInfo.InvariantCulture,
                            TypeNameHandling = TypeNameHandling.All,
                            SerializationBinder = new ProfileSerializationBinder()
                        };
                        deserializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());

                        // Returns null when the JSON root is not a Profile. The code then goes on
                        // to the BringProfileToFront call below and returns null.
                        var profile = deserializer.Deserialize(sr, typeof(Profile)) as Profile;

                        if (profile != null)
                        {
                            LastDirectory = file.Path.FullName;
                            // The given reference itself becomes current, so later Move, Rename
                            // and Save calls change this FolderItem instance.
                            ChangeCurrentProfile(profile, file);
                            // Only moves an existing recent entry to the front. A file that is not
                            // yet in the list is added only when Save runs.
                            BringProfileToFront(file);

                            profile.CheckSequenceNumber();
                            // Records the checksum as loaded. Save compares against it to skip
                            // rewriting an unchanged profile.
                            profile.FileChecksum = profile.Checksum;
                            // Marks the first step, the same step Save marks before writing.
                            if (profile.Sequence != null && profile.Sequence.Count > 0) profile.Sequence[0].IsFirst = true;
                            return profile;
                        }
                    }
                }
                // Reached only when the JSON file deserialized to null, because every other branch
                // has already returned.
                BringProfileToFront(file);
            }
            catch (Exception e)
            {
                // When the dialog returns true, the file is deleted without a second confirmation,
                // through Delete with confirm set to false.
                if ((DialogService.ShowDialog(App.GetLocString("txt_ReadWriteError"), new Views.Dialogs.CorruptProfileDialogView(App.GetLocString("txt_ErrorLoadFile"), e.Message),
                    new ViewModels.Dialogs.CorruptProfileDialogViewModel(), DialogButtonsType.Ok) as bool?) == true)
                    Delete(new List<string>() { file.FullName }, false);
            }
            return null;
        }
        /// <summary>
        /// Makes an imported profile current. LastDirectory must be set first so that
        /// CreateProfileReference puts the reference in pathName. The profile is not saved here.
        /// </summary>
        public void SwitchToImportedProfile(Profile profile, string pathName)
        {
            LastDirectory = pathName;
            ChangeCurrentProfile(profile, CreateProfileReference(profile));

            return;
        }

        /// <summary>
        /// Reads a profile the same way as Load but changes no service state: not the current
        /// profile, LastDirectory, the recent list or FileChecksum. Any error returns null without
        /// a dialog.
        /// </summary>
        public Profile LoadOnly(FolderItem file)
        {
            try
            {
                if (file.FullName.ToLower().EndsWith(".bdx"))
                {
                    var profile = LoadBendex(file);

                    return profile;
                }
                else if (file.FullName.ToLower().EndsWith(".dxf") || file.FullName.ToLower().EndsWith(".dwg"))
                {
                    var profile = LoadDxf(file);

                    return profile;
                }
                else
                {
                    using (StreamReader sr = File.OpenText(file.FullName))
                    {
                        JsonSerializer deserializer = new JsonSerializer
                        {
                            Culture = CultureInfo.InvariantCulture,
                            TypeNameHandling = TypeNameHandling.All,
                            SerializationBinder = new ProfileSerializationBinder()
                        };
                        deserializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());

                        var profile = deserializer.Deserialize(sr, typeof(Profile)) as Profile;

                        // Only a successfully read profile gets CheckSequenceNumber. A null result
                        // falls through and returns null.
                        if (profile != null)
                        {
                            sr.Close();
                            sr.Dispose();

                            profile.CheckSequenceNumber();
                            
                            return profile;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Save current profile
        /// </summary>
        public void Save(Profile profile, string path = null)
        {
            // A profile with no steps is not saved at all: no .profex or .profile file is written
            // and the recent list is unchanged.
            if (profile.Sequence.Count == 0) return;
            profile.Sequence[0].IsFirst = true;
            var fileName = profile.ProfileName + ".profile";
            // The folder is the path argument, then LastDirectory, and otherwise the configured
            // local profiles folder, as chosen by the IsNullOrWhiteSpace checks below.
            if (path == null && LastDirectory != null) path = LastDirectory;
            // The .profex export is written on every save, before the unchanged check, so it is
            // rewritten even when the .profile file is not.
            var profex = profile.Export();
            var profexContent = profex.ToString();
            double maxFileWidth = profex.CalculateFlatSheetWidth(false);
            var profexFileName = profile.ProfileName + ".profex";
            var profexFilePath = string.IsNullOrWhiteSpace(path) ? Path.Combine(Config.MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath, profexFileName) : Path.Combine(path, profexFileName);
            // This write is outside the try block, so an I/O error here is thrown to the caller
            // instead of being shown in a dialog.
            File.WriteAllText(profexFilePath, profexContent);
            var filePath = string.IsNullOrWhiteSpace(path) ? Path.Combine(Config.MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath, fileName) : Path.Combine(path, fileName);

            profile.VerifyProfile();
            // The JSON write is skipped only when the loaded checksum, the stored checksum and a
            // fresh calculation all agree and the file already exists. In that case the recent
            // list is not touched either.
            if (profile.FileChecksum == profile.Checksum && profile.Checksum == profile.CalculateChecksum() && File.Exists(filePath))
            {
                // No need to update profile file in case profile is unchanged 
                return;
            }

            // The stamp is set before UpdateChecksum, so it is included in the checksum that is
            // stored.
            profile.BendSetup.PlcVersion = "1.53";

            // After this, Checksum reflects the content to be written. FileChecksum is not changed
            // here.
            profile.UpdateChecksum();

            try
            {
                JsonSerializer serializer = new JsonSerializer
                {
                    DefaultValueHandling = DefaultValueHandling.Include,
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.All,
                    Culture = CultureInfo.InvariantCulture
                };
                serializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());

                using (StreamWriter sw = new StreamWriter(filePath))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, profile);
                }

                // The current reference is what goes into the recent list, even when the profile
                // being saved is another one, as in Clone.
                if (CurrentProfileReference != null)
                {
                    AddRecentProfile(CurrentProfileReference);
                    CurrentProfileReference.LoadImage();
                }

            }
            catch (Exception e)
            {
                DialogService.ShowDialog(e.Message, new Views.Dialogs.IncorrectPathDialogView());
            }
        }

        /// <summary>
        /// Delete the list of profiles in function of files path
        /// </summary>
        /// <param name="fileNames">file paths</param>
        /// <param name="confirm">ask for confirmation before deleting</param>
        public void Delete(List<string> fileNames, bool confirm = true)
        {
            bool result = false;
            // With confirm on, a single dialog covers the whole list and names only the first
            // path. A false result deletes nothing.
            if (confirm)
            {
                string shortname = fileNames[0];
                Views.Dialogs.DeleteConfirmationDialogView confirmWindow = new Views.Dialogs.DeleteConfirmationDialogView();
                result = (bool)DialogService.ShowDialog(string.Format(App.GetLocString("txt_DeleteProfileWarning"), shortname),
                    confirmWindow, null,
                    DialogButtonsType.OkCancel);
            }
            else
            {
                result = true;
            }

            if (result)
            {
                // Each file is handled in its own try block, so one failure shows a dialog and the
                // loop goes on with the next path.
                for (int i = 0; i < fileNames.Count; i++)
                {
                    try
                    {
                        string fileName = fileNames[i];
                        FileInfo pf = new FileInfo(fileName);
                        // Runs before the delete. The FileInfo is not used afterwards.
                        pf.Refresh();

                        // actually delete file or folder
                        DeleteFileOrFolder(fileName);
                        
                        // Clears the current profile when its file is deleted, so later Save or
                        // Rename calls do not point at the removed file.
                        if (CurrentProfileReference != null && CurrentProfileReference.FullName == fileName)
                        {
                            CurrentProfile = null;
                            CurrentProfileReference = null;
                        }
                        // Removes the entry only in memory. The recent file is rewritten on the
                        // next SaveRecentSettingFile.
                        RemoveRecentProfile(fileName);
                        // The whole path is lowercased before replacing the extension. For
                        // example, "D:\P\Bracket.profile" becomes "d:\p\bracket.profex".
                        string profexFn = fileName.ToLower().Replace(".profile", ".profex");
                        if (File.Exists(profexFn))
                        {
                            File.Delete(profexFn);
                        }
                    }
                    catch (Exception e)
                    {
                        DialogService.ShowDialog(App.GetLocString("txt_ReadWriteError"), new Views.Dialogs.IncorrectPathDialogView(App.GetLocString("txt_ErrorFileDelete"), e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Drops entries whose files no longer exist, in memory only. The recent file is not
        /// rewritten here.
        /// </summary>
        public void CheckRecentProfilesList()
        {
            //remove the profiles that no longer existing
            List<FolderItem> listToRemove = RecentProfiles.Where(p => !File.Exists(p.FullName)).ToList();
            // The list was copied first, so RemoveRecentProfile changes RecentProfiles without
            // disturbing this loop.
            for(int i = 0; i< listToRemove.Count; i++)
            {
                RemoveRecentProfile(listToRemove[i].FullName);
            }
        }

        /// <summary>
        /// Search for a profile
        /// </summary>
        /// <param name="name">name of profile</param>
        /// <returns></returns>
        public Profile Search(string name)
        {
            // The name is lowercased, and .profile is added when the original name lacks it. For
            // example, "Bracket" becomes "bracket.profile".
            string fileName = name.ToLower();
            if (!name.EndsWith(".profile")) fileName += ".profile";
            Profile profile = null;
            // The local profiles folder is searched recursively first. Each match is passed to
            // Load, which makes it the current profile and updates LastDirectory.
            Directory.GetFiles(Seltevik.Config.MachineConfigService.Instance.ConfigData.AppConfig.LocalProfilesFolderPath, "*.profile", SearchOption.AllDirectories).ToList().ForEach(
                f =>
                {
                    // After the first successful load, profile is non-null and this check skips
                    // later files. The return below only leaves the lambda, not the loop.
                    if (profile == null && f.ToLower().EndsWith(fileName))
                    {
                        profile = Load(new FolderItem()
                        {
                            Type = FileType.File,
                            Description = Path.GetFileNameWithoutExtension(f),
                            Path = new SerializableDirectoryInfo(new DirectoryInfo(Path.GetDirectoryName(f))),
                            FullName = f
                        });
                        // When Load returns null, the loop goes on to the next matching file.
                        if (profile != null)
                        {
                            return;
                        }
                    }
                }
            );
            // Network locations are searched only when the local search found nothing and the
            // network settings file exists.
            if (profile == null && File.Exists(ViewModels.Settings.NetworkSettingsViewModel.FileName))
            {
                // The settings file is read through BasicEncryption with the password from
                // NetworkSettingsViewModel, then parsed as a JSON list of locations.
                string data = Seltevik.Core.Util.BasicEncryption.ReadAllText(ViewModels.Settings.NetworkSettingsViewModel.FileName, ViewModels.Settings.NetworkSettingsViewModel.Password);
                List<ViewModels.Settings.NetworkLocation> locs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ViewModels.Settings.NetworkLocation>>(data);
                // Locations are tried in list order. Inactive locations are skipped, and an error
                // in one location is swallowed so the search moves on.
                for (int i = 0; i < locs.Count; i++)
                {
                    var l = locs[i];
                    if (l.IsActive)
                    {
                        try
                        {
                            // Takes the first file whose name matches in that location's folder
                            // tree.
                            string retVal = Directory.GetFiles(l.Path, fileName, SearchOption.AllDirectories).FirstOrDefault();
                            if (retVal != null)
                            {
                                profile = Load(new FolderItem()
                                {
                                    Type = FileType.File,
                                    Description = Path.GetFileNameWithoutExtension(retVal),
                                    Path = new SerializableDirectoryInfo(new DirectoryInfo(Path.GetDirectoryName(retVal))),
                                    FullName = retVal
                                });
                                // Stops after the first location with a match, even when Load
                                // returned null for that file.
                                break;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            return profile;
        }

        /// <summary>
        /// Clone an object
        /// </summary>
        /// <param name="o">the object to clone</param>
        /// <returns></returns>
        private object CloneObject(object o)
        {
            // Makes a shallow copy: a new instance plus every public property that can be written.
            Type t = o.GetType();
            PropertyInfo[] pi = t.GetProperties();

            // An empty member name with CreateInstance calls the type's parameterless constructor.
            // A type without one throws here.
            object p = t.InvokeMember("", BindingFlags.CreateInstance, null, o, null);
            // Read-only properties keep the values set by the constructor. Properties that hold
            // objects are copied as references, so the clone shares those objects with the
            // original.
            foreach (PropertyInfo info in pi)
            {
                if (info.CanWrite)
                {
                    // copy value types and immutable reference types 
                    info.SetValue(p, info.GetValue(o, null), null);
                }
            }
            return p;
        }
        #endregion

        #region Windows Explorer delete without confirmation

        /// <summary>
        /// Sequential layout with automatic character set is used for the shell file operation
        /// structure passed to SHFileOperation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// The automatic character set must match the struct above so the string fields are
        /// marshalled the same way.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        /// <summary>
        /// FO_DELETE selects a delete operation. FOF_ALLOWUNDO sends the items to the Recycle Bin,
        /// and FOF_NOCONFIRMATION suppresses the shell's prompt.
        /// </summary>
        const int FO_DELETE = 3;
        const int FOF_ALLOWUNDO = 0x40;
        const int FOF_NOCONFIRMATION = 0x0010;

        /// <summary>
        /// Deletes a file or a folder with its contents through the shell without prompting. The
        /// return value is ignored, so failures are not reported to Delete.
        /// </summary>
        public static void DeleteFileOrFolder(string path)
        {
            var shf = new SHFILEOPSTRUCT();
            shf.wFunc = FO_DELETE;
            // pFrom is a list of paths separated by nulls and ended by an extra null. The two null
            // characters end this list of one path.
            shf.pFrom = path + '\0' + '\0';
            shf.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION;
            // hwnd stays IntPtr.Zero, so no owner window is given for any shell UI.
            SHFileOperation(ref shf);
        }

        #endregion
    }

    #region Class Serializable DirectoryInfo
    /// <summary>
    /// Holds a snapshot of a folder's attributes that BinaryFormatter and JSON can both store,
    /// unlike DirectoryInfo.
    /// </summary>
    [Serializable]
    public class SerializableDirectoryInfo : System.Runtime.Serialization.ISerializable
    {
        public string FullName { get; set; }
        public string Name { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public bool Exists { get; set; }

        public SerializableDirectoryInfo()
        {
        }

        /// <summary>
        /// Copies the values at construction time. A null argument leaves every property at its
        /// default.
        /// </summary>
        public SerializableDirectoryInfo(DirectoryInfo directoryInfo)
        {
            if (directoryInfo != null)
            {
                FullName = directoryInfo.FullName;
                Name = directoryInfo.Name;
                CreationTime = directoryInfo.CreationTime;
                LastAccessTime = directoryInfo.LastAccessTime;
                LastWriteTime = directoryInfo.LastWriteTime;
                Exists = directoryInfo.Exists;
            }
        }

        /// <summary>
        /// Used by binary deserialization. The keys must match those written in GetObjectData, or
        /// reading throws.
        /// </summary>
        protected SerializableDirectoryInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            FullName = info.GetString("FullName");
            Name = info.GetString("Name");
            CreationTime = info.GetDateTime("CreationTime");
            LastAccessTime = info.GetDateTime("LastAccessTime");
            LastWriteTime = info.GetDateTime("LastWriteTime");
            Exists = info.GetBoolean("Exists");
        }

        /// <summary>
        /// Writes the six properties under their own names, which the protected constructor reads
        /// back.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("FullName", FullName);
            info.AddValue("Name", Name);
            info.AddValue("CreationTime", CreationTime);
            info.AddValue("LastAccessTime", LastAccessTime);
            info.AddValue("LastWriteTime", LastWriteTime);
            info.AddValue("Exists", Exists);
        }

        /// <summary>
        /// Builds a new DirectoryInfo from FullName, so its attributes are read again rather than
        /// taken from this snapshot.
        /// </summary>
        public DirectoryInfo ToDirectoryInfo()
        {
            return new DirectoryInfo(FullName);
        }
    }
    #endregion
}
