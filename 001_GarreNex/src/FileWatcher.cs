/*
 * Watches one named file inside the application's folder under the common application data
 * directory, and turns file system Renamed and Changed notifications into the RenamedFile and
 * SettingFileChanged events. The constructor only works out the folder; nothing is watched until
 * CreateFileWatcher runs, so callers should subscribe to the events before calling it. A single
 * flag shared by both handlers limits how often events are raised, depending on the
 * isReloadDataFile mode chosen at construction.
 */
using System;
using System.Configuration;
using System.IO;

namespace GarreNex
{
    class FileWatcher
    {
        #region Fields
        private string _fileFilter;
        private string _filePath;
        private FileSystemWatcher _settingFileWatcher;
        /// <summary>
        /// Set by whichever handler fires first and never cleared. After that, RenamedFile is never
        /// raised again and, outside reload mode, neither is SettingFileChanged.
        /// </summary>
        private bool _isOnChangedAlreadyProcessed;
        private bool _isReloadDataFile;
        #endregion

        #region Delegates
        public delegate void SettingFileChangedEventHandler(string FileName);
        public event SettingFileChangedEventHandler SettingFileChanged;
        public delegate void RenamedFileEventHandler();
        public event RenamedFileEventHandler RenamedFile;
        

        #endregion

        #region Constructor
        public FileWatcher(string FileName, bool isReloadDataFile)
        {
            _isOnChangedAlreadyProcessed = false;
            _isReloadDataFile = isReloadDataFile;
            _fileFilter = FileName;
            string directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // If the appName setting is missing, Path.Combine receives null and throws
            // ArgumentNullException.
            _filePath = Path.Combine(directoryPath, ConfigurationManager.AppSettings["appName"]);
        }

        #endregion

        #region Methods
        public void CreateFileWatcher()
        {
            _settingFileWatcher = new FileSystemWatcher();
            // The folder must already exist, because FileSystemWatcher rejects a path to a missing
            // directory.
            _settingFileWatcher.Path = _filePath;
            _settingFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite |
                NotifyFilters.LastAccess;
            _settingFileWatcher.Filter = _fileFilter;
            _settingFileWatcher.Renamed += new RenamedEventHandler(OnRenamed);
            _settingFileWatcher.Changed += new FileSystemEventHandler(OnChanged);
            _settingFileWatcher.EnableRaisingEvents = true;
        }

        #endregion
        #region Event Handlers

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            if (!_isOnChangedAlreadyProcessed)
            {
                LoggingManager.log.Info(e.OldFullPath + " has been renamed to " + e.FullPath);
                _isOnChangedAlreadyProcessed = true;
                //  Raising RenamedFile Event.
                if (RenamedFile != null)
                    RenamedFile();
            }
        }

        /// <summary>
        /// In reload mode every Changed notification is passed on, including the repeated ones a
        /// single save can produce. Otherwise only the first one ever is passed on.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (!_isReloadDataFile)
            {
                if (!_isOnChangedAlreadyProcessed)
                {
                    LoggingManager.log.Info(e.Name + " has been modified.");
                    _isOnChangedAlreadyProcessed = true;
                    //  Raising SettingFileChanged Event.
                    if (SettingFileChanged != null)
                        SettingFileChanged(e.FullPath);
                }
            }
            else
            {
                LoggingManager.log.Info(e.Name + " has been modified.");
                if (SettingFileChanged != null)
                    SettingFileChanged(e.FullPath);
            }
        }
        #endregion
    }
}
