using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Galviren.Classes
{
    /// <summary>
    /// Updates from the folder "Update" under the app data folder. When a program file with a
    /// higher version than the running one is put there (with the files that go with it), and no
    /// job is running, the files replace those next to the program (the replaced ones are kept as
    /// *.old), the new version is started with -update and this one ends. CleanOldVersion, at the
    /// next start, deletes the *.old files and records the version in the config.
    /// </summary>
    [ComVisible(false)]
    public class Updater
    {
        private const string OldSuffix = ".old";
        private FileSystemWatcher watcher;
        private Timer timer;

        public DirectoryInfo UpdateFolder => new DirectoryInfo(GlobalGalviren.GetFilePath("Update"));

        private static string ProgramFile => typeof(Updater).Assembly.Location;

        private static string ProgramFolder => Path.GetDirectoryName(ProgramFile);

        public void StartMonitoring()
        {
            if (watcher != null) return;
            var folder = UpdateFolder;
            folder.Create();
            // Files are usually copied in one after another: the check waits until the folder has
            // been quiet for a few seconds.
            timer = new Timer(x => CheckForUpdate(), null, 5000, Timeout.Infinite);
            watcher = new FileSystemWatcher(folder.FullName) { IncludeSubdirectories = true };
            FileSystemEventHandler changed = (s, e) => timer.Change(5000, Timeout.Infinite);
            watcher.Created += changed;
            watcher.Changed += changed;
            watcher.EnableRaisingEvents = true;
        }

        private void CheckForUpdate()
        {
            try
            {
                string newProgram = Path.Combine(UpdateFolder.FullName, Path.GetFileName(ProgramFile));
                if (!File.Exists(newProgram)) return;
                Version version = AssemblyName.GetAssemblyName(newProgram).Version;
                if (version <= GlobalGalviren.GalvirenVersionObj) return;
                var queue = GlobalGalviren.ServerManager.JobQueue;
                if (queue.ActiveItem != null || queue.EnqueuedGuids.Any())
                {
                    timer.Change(10000, Timeout.Infinite);
                    return;
                }
                GlobalGalviren.ServerManager.LogAction(string.Format("Aktualizácia na verziu {0}.", version));
                Apply();
                Process.Start(ProgramFile, "-update");
                GlobalGalviren.AppExit();
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
        }

        /// <summary>
        /// Copies the update over the program; on a failure the replaced files are put back.
        /// </summary>
        private void Apply()
        {
            var folder = UpdateFolder;
            var replaced = new List<string>();
            try
            {
                foreach (var file in folder.GetFiles("*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(ProgramFolder, file.FullName.Substring(folder.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (File.Exists(target))
                    {
                        File.Delete(target + OldSuffix);
                        File.Move(target, target + OldSuffix);
                        replaced.Add(target);
                    }
                    file.CopyTo(target);
                }
            }
            catch
            {
                foreach (var target in replaced)
                {
                    File.Delete(target);
                    File.Move(target + OldSuffix, target);
                }
                throw;
            }
            foreach (var file in folder.GetFiles("*", SearchOption.AllDirectories))
                file.Delete();
        }

        /// <summary>
        /// Deletes the files a previous update left (retrying while the old process still ends)
        /// and records the running version as the config's CurrentVersionApp.
        /// </summary>
        public void CleanOldVersion()
        {
            var config = GlobalGalviren.Config;
            if (config.CurrentVersionApp != GlobalGalviren.GalvirenVersion)
            {
                config.CurrentVersionApp = GlobalGalviren.GalvirenVersion;
                config.Save();
            }
            GlobalGalviren.RunTask(() =>
            {
                for (int i = 0; i < 10; i++)
                {
                    var files = Directory.GetFiles(ProgramFolder, "*" + OldSuffix, SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        try { File.Delete(file); }
                        catch (Exception) { }
                    }
                    if (files.All(x => !File.Exists(x))) return;
                    Thread.Sleep(1000);
                }
            });
        }
    }
}
