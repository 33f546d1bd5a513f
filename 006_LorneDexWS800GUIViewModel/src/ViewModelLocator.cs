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
            // The provider must be set before the Main getter runs, because ServiceLocator.Current
            // has nothing to resolve from until then.
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => GalaSoft.MvvmLight.Ioc.SimpleIoc.Default);

           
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
                // SimpleIoc hands back one shared MainViewModel for the default key, so every read
                // of Main returns the same instance.
                return CommonServiceLocator.ServiceLocator.Current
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
