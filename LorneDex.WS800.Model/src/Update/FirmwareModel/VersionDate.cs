
namespace LorneDex.WS800.Model.Update.FirmwareModel
{
    /// <summary>
    /// The release date of the firmware package on disk. It is set while the update window shows
    /// it, so the change is raised.
    /// </summary>
    public class VersionDate : ModelBase
    {
        private string _latest;

        public string Latest
        {
            get { return _latest; }
            set
            {
                _latest = value;
                OnPropertyChanged(nameof(Latest));
            }
        }
    }
}
