using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorneDex.WS800.Common.MVVM
{
    /// <summary>
    /// Base of the view models: a setter calls OnPropertyChanged with the property name, or with
    /// none and the compiler fills it in.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
