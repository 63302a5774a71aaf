/*
 * Watches one file in the ProgramDataFilePath folder and turns file-system change and rename
 * notifications into the FileChanged and FileRenamed events. The constructor only records the file
 * name and folder; nothing is watched until CreateFileWatcher runs, and Dispose stops it. With
 * isReloadDataFile false, one shared flag lets only the first change or rename through. With it
 * true, every change notification is forwarded, though renames still pass only once.
 */
using System;
using System.IO;

namespace GarreNex.Utils
{
    class FileWatcher
    {
        private string _fileFilter;
        private string _filePath;
        private System.IO.FileSystemWatcher _settingFileWatcher;
        /// <summary>
        /// Set by the first forwarded rename, or by the first change when isReloadDataFile is
        /// false. It is never cleared here, so once set, those paths raise nothing more for this
        /// object's life.
        /// </summary>
        private bool _isOnChangedAlreadyProcessed;
        private bool _isReloadDataFile;

        public event System.Action FileChanged;
        public event System.Action FileRenamed;

        public FileWatcher(string FileName,bool isReloadDataFile)
        {
            _isOnChangedAlreadyProcessed = false;
            _isReloadDataFile = isReloadDataFile;

            _fileFilter = FileName;
            _filePath = DataValues.ProgramDataFilePath;

            LoggingManager.log.Info("File settings observe at " + _filePath);
        }

        public void CreateFileWatcher()
        {

            _settingFileWatcher = new System.IO.FileSystemWatcher();
            // Setting Path throws if the folder doesn't exist, so the folder must exist before
            // this call.
            _settingFileWatcher.Path = _filePath;

            _settingFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                                   NotifyFilters.LastWrite | NotifyFilters.LastAccess;

            _settingFileWatcher.Filter = _fileFilter;

            _settingFileWatcher.Renamed += new RenamedEventHandler(_settingFileWatcher_Renamed);
            _settingFileWatcher.Changed += new FileSystemEventHandler(_settingFileWatcher_Changed);

            _settingFileWatcher.EnableRaisingEvents = true;

        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, so FileChanged handlers don't run
        /// on the UI thread. One save can raise several Changed notifications, and with
        /// isReloadDataFile true each one is forwarded.
        /// </summary>
        private void _settingFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (_isReloadDataFile==false)
            {

                if (!_isOnChangedAlreadyProcessed)
                {
                    LoggingManager.log.Info(e.Name + " has been modified.");
                    _isOnChangedAlreadyProcessed = true;
                    if (FileChanged != null)
                    {
                        FileChanged();
                    }
                }
            }
            else
            {
                LoggingManager.log.Info(e.Name + " has been modified.");
                if (FileChanged != null)
                {
                    FileChanged();
                }
            }


        }

        private void _settingFileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (!_isOnChangedAlreadyProcessed)
            {
                LoggingManager.log.Info(e.OldFullPath + " has been renamed to " + e.FullPath);
                _isOnChangedAlreadyProcessed = true;
                if (FileRenamed != null)
                {
                    FileRenamed();
                }
            }
        }

        /// <summary>Stops watching the file.</summary>
        public void Dispose()
        {
            // Does nothing if CreateFileWatcher was never called.
            _settingFileWatcher?.Dispose();
        }
    }
}
