/*
 * Lets the user pick a receiver model to open without hardware. Each of the four model commands
 * builds a DataContext marked Offline with the chosen ReceiverMode, creates the matching main
 * window and view model, closes this selection window and the parent passed to the constructor,
 * then shows the new window. WindowLoaded has to run first, since the model commands close
 * _currentWindow and only WindowLoaded sets it. Cancel brings the welcome window forward and asks
 * the owner, through ClosingRequest, to close this view.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.View.OfflineModeSelection;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.SystemStatus;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Model.DataContext;
using LorneDex.WS800.GUI.ViewModel.Connection;


namespace LorneDex.WS800.GUI.ViewModel.OfflineModeSelection
{
    public class OfflineModeSelectionVM : ViewModelBase
    {
        #region -- Construcstors
        /// <summary>
        /// parent may be null; it is then simply not closed when a model is chosen.
        /// </summary>
        public OfflineModeSelectionVM(Window  parent)
        {
            _parentWindow = parent;
            WS880Command = new RelayCommand((param) =>
            {
                WS880CommandFunction();
            });

            WS840Command = new RelayCommand((param) =>
            {
                WS840CommandFunction();
            });
            RenlatoCommand = new RelayCommand((param) =>
            {
                RenlatoCommandFunction();
            });
            Dialog10Command = new RelayCommand((param) =>
            {
                Dialog10CommandFunction();
            });

            ClickCancel = new RelayCommand((param) =>
            {
                ClickCancelFunction();
            });

        }
        #endregion
        #region -- Members
        private readonly Window _parentWindow;
        /// <summary>
        /// Set by WindowLoaded from the command parameter; null until then, so a model command run
        /// earlier would throw at Close.
        /// </summary>
        private Window _currentWindow;
        #endregion

        #region --Commands

        public ICommand WS880Command { get; set; }
        public ICommand WS840Command { get; set; }
        public ICommand RenlatoCommand { get; set; }
        public ICommand Dialog10Command { get; set; }
        public ICommand ClickCancel { get; set; }
        /// <summary>
        /// Raised only by cancel; the welcome view model subscribes to it to close this view.
        /// </summary>
        public event EventHandler ClosingRequest;
        #endregion

        #region --Other
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    _currentWindow = param as Window;
                });
            }
        }

        private void ClickCancelFunction()
        {
            // Without a subscriber nothing happens, not even the activation. First throws if no
            // WelcomeWindow is open.
            if (ClosingRequest!= null) {

                Application.Current.Windows.OfType<WelcomeWindow>().First().Activate();
           
                ClosingRequest(this, EventArgs.Empty);
            }
        }

        private void RenlatoCommandFunction() {

            var context = new DataContext
            {
                ConnectionType = ConnectionType.Offline,
                ReceiverModeSelectedOffline = ReceiverMode.Renlato
            };
            var renlatoW = new RenlatoWindow();
            renlatoW.DataContext = new RenlatoWindowVM(context);
            // The new window is built and given its view model before the old windows close, and
            // shown only after they do.
            _currentWindow.Close();
            if (_parentWindow != null) _parentWindow.Close();
            renlatoW.Show();
        }
        /// <summary>
        /// WS840 and WS880 open the same WS800Window and differ only in the ReceiverMode stored in
        /// the context.
        /// </summary>
        private void WS840CommandFunction()
        {
            var context = new DataContext
            {
                ConnectionType = ConnectionType.Offline,
                ReceiverModeSelectedOffline = ReceiverMode.WS840
            };
            var ws800W = new WS800Window();
            ws800W.DataContext = new WS800WindowVM(context);
            _currentWindow.Close();
            if (_parentWindow != null) _parentWindow.Close();
            ws800W.Show();
        }

        private void WS880CommandFunction() {
            var context = new DataContext
            {
                ConnectionType = ConnectionType.Offline,
                ReceiverModeSelectedOffline = ReceiverMode.WS880
            };
            var ws800W = new WS800Window();
            ws800W.DataContext = new WS800WindowVM(context);
            _currentWindow.Close();
            if (_parentWindow != null) _parentWindow.Close();
            ws800W.Show();
        }
        private void Dialog10CommandFunction()
        {
            var context = new DataContext
            {
                ConnectionType = ConnectionType.Offline,
                ReceiverModeSelectedOffline = ReceiverMode.Dialog10
            };
            var window = new Dialog10Window();
            window.DataContext = new Dialog10WindowVM(context);
            _currentWindow.Close();
            if (_parentWindow != null) _parentWindow.Close();
            window.Show();
        }

        #endregion
    }
}
