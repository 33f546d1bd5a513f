/*
 * Exposes MainViewModel to XAML bindings through the MVVM Light SimpleIoc default container. The
 * constructor registers the type and Main resolves it on each read; without a key SimpleIoc
 * returns the same cached instance each time, so every binding shares one MainViewModel.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace LorneDex.WS800.GUI.ViewModel
{
    public class ViewModelLocator
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
            : base()
        {
           
            #region Initialize ViewModel

            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MainViewModel>();

            #endregion
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return GalaSoft.MvvmLight.Ioc.SimpleIoc.Default
                    .GetInstance<MainViewModel>();
            }
        }

        #endregion

        #region Public Methods

        public static void Cleanup()
        {            
        }

        #endregion
    }
}
