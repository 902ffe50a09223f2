/*
 * The program's entry point: opens the splash screen, which runs the startup tasks and then opens
 * the main window. Exceptions nobody caught are written to the log.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Exceptions of other threads end the process; they are logged first.
            AppDomain.CurrentDomain.UnhandledException += (s, args) => LoggingWrapper.Error("Unhandled exception", args.ExceptionObject as Exception);

            // The default ShutdownMode (OnLastWindowClose) keeps the program alive while the splash
            // hands over to the main window.
            new SplashScreen().Show();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LoggingWrapper.Error("Unhandled exception", e.Exception);
        }
    }
}
