/*
 * Holds the title (Tilte) and body text of a generic help dialog and raises change notifications
 * so bound text updates. Close closes the window passed as the command parameter.
 */
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;

namespace LorneDex.WS800.GUI.ViewModel.HelpMenu
{
    public class HelpVM : ViewModelBase
    {
        private string _tilte;
        private string _content;

        public string Tilte
        {
            get { return _tilte; }
            set
            {
                _tilte = value;
                OnPropertyChanged("Tilte");
            }
        }

        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        public ICommand Close
        {
            get
            {
                // The parameter must be a Window. Otherwise the cast gives null and calling Close
                // throws.
                return new RelayCommand(p =>
                {
                    (p as Window).Close();
                });
            }
        }
    }
}
