using System.Collections.Generic;

namespace LorneDex.WS800.Model.Update
{
    /// <summary>
    /// One firmware in a download or update list: its files, the name of its entry in the version
    /// settings, the download progress and the installed and available versions. These change
    /// while the list is shown, so each change is raised.
    /// </summary>
    public class DownloadFWInfo : ModelBase
    {
        private long _progressValue;
        private string _oldVersion;
        private string _newVersion;
        private bool? _uptoDated;

        public DownloadFWInfo()
        {
        }

        public DownloadFWInfo(List<FileInfo> fileInfos, string reflectName)
        {
            FileInfos = fileInfos;
            ReflectName = reflectName;
        }

        public List<FileInfo> FileInfos { get; }

        public string ReflectName { get; }

        public long ProgressValue
        {
            get { return _progressValue; }
            set { Set(ref _progressValue, value); }
        }

        public string OldVersion
        {
            get { return _oldVersion; }
            set { Set(ref _oldVersion, value); }
        }

        public string NewVersion
        {
            get { return _newVersion; }
            set { Set(ref _newVersion, value); }
        }

        /// <summary>
        /// Null until the versions have been compared.
        /// </summary>
        public bool? UptoDated
        {
            get { return _uptoDated; }
            set { Set(ref _uptoDated, value); }
        }
    }
}
