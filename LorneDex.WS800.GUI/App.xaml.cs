using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.ViewModel;
using log4net;
using log4net.Config;
using WPFLocalizeExtension.Engine;

namespace LorneDex.WS800.GUI
{
    /// <summary>
    /// Starts the program: logging, then the saved language, then the Welcome window (StartupUri),
    /// so every view model is built with the culture already in place.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()),
                new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            logger.Info("Application start");

            var culture = CultureInfo.GetCultureInfo(Help.LoadSetting("lang").ToString());
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            LocalizeDictionary.Instance.Culture = culture;

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}
