namespace LorneDex.WS800.Model.Update
{
    /// <summary>
    /// A file to download: where it comes from and the local path it is saved to.
    /// </summary>
    public class FileInfo
    {
        public FileInfo(string url, string fileName)
        {
            URL = url;
            FileName = fileName;
        }

        public string URL { get; }

        public string FileName { get; }
    }
}
