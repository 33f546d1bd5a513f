/*
 * Lets the user edit a proxy configuration in a window. Save turns the typed port text into the
 * numeric port, then runs Close to shut the window. If the text does not parse, both the port text
 * and the number are cleared. Close does nothing when the view model was built without a view.
 */
using System.Windows.Input;

using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.Model.Update;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard
{
    public class ProxyConfigVM : ViewModelBase
    {
        #region Variables

        private ProxyConfig _proxy;
        /// <summary>
        /// Stays null when the one-argument constructor is used.
        /// </summary>
        private readonly ProxyConfigView _currentWindow;

        #endregion

        #region Getter & Setters

        public ProxyConfig Proxy
        {
            get { return _proxy; }
            set
            {
                _proxy = value;
                OnPropertyChanged("Proxy");
            }
        }
        #endregion

        #region Const

        public ProxyConfigVM(ProxyConfig proxy)
        {
            Proxy = proxy;
        }

        public ProxyConfigVM(ProxyConfig proxy, ProxyConfigView v) : this(proxy)
        {
            _currentWindow = v;
        }

        #endregion

        #region Commands

        public ICommand Save
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    try
                    {
                        // int.Parse throws on null, non-numeric or out-of-range text. For example,
                        // "8080" gives 8080, but "80a" lands in the catch.
                        Proxy.Port = int.Parse(Proxy.PortString);
                    }
                    catch
                    {
                        Proxy.PortString = null;
                        Proxy.Port = 0;
                    }

                    // Runs whether or not parsing succeeded, so Save always ends by closing the
                    // window.
                    Close.Execute(null);
                });
            }
        }

        public ICommand Close
        {
            // Each read of the property builds a new RelayCommand.
            get { return new RelayCommand(_ => { _currentWindow?.Close(); }); }
        }

        #endregion
    }
}
