using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorneDex.WS800.Model
{
    /// <summary>
    /// Base of the small bindable item classes; a setter calls OnPropertyChanged() and the
    /// property name is filled in by the compiler.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
