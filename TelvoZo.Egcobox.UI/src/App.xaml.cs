/*
 * Starts the application by clearing a trace log under the user's application data folder and
 * catching unhandled UI-thread exceptions. It then builds the main view model and window and
 * initializes the view model, a second time with the one command-line argument if exactly one is
 * given.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using TelvoZo.Egcobox.UI.ViewModels;
using torronia.Toolkit.Localization;


namespace TelvoZo.Egcobox.UI
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        //entry here
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            if (!Directory.Exists(Path.GetDirectoryName(LogFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
            }
            // File.Delete does not throw for a missing file, so each run starts with an empty log.
            File.Delete(LogFilePath);
            Trace.Listeners.Add(new TextWriterTraceListener(LogFilePath));
            // Entries are written at once, so the log keeps them even if the process ends
            // abruptly.
            Trace.AutoFlush = true;
            
            // Set up global error handling.
            DispatcherUnhandledException += HandleUnhandledException;
            MainViewModel mainViewModel = new MainViewModel();
            MainWindow mainWindow = new MainWindow(mainViewModel);
            mainViewModel.Initialize(null);
            mainWindow.Show();
            if (e.Args.Length == 1) {
                // Two or more arguments are ignored; only a single argument is passed on.
                mainViewModel.Initialize(e.Args[0]);
            }
        }

        private void HandleUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Trace.TraceError(e.Exception.ToString());
            // Failures in localization or the message box are swallowed so shutdown still happens.
            try
            {
                string message = string.Format("{0}:\n{1}\n", LocalizationService.Instance.Localize("ErrorMessage.UnrecoverableError", "An unrecoverable error has occured"), e.Exception.Message);
                string title = string.Format("Egcobox {0} - {1}",
                    Assembly.GetEntryAssembly().GetName().Version.ToString(3),
                    LocalizationService.Instance.Localize("MsgDialogFatalError.Title", "Fatal Error"));
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch { }
            // Marking it handled stops the default crash; the app then closes itself.
            e.Handled = true;
            Shutdown();
        }

        protected static readonly string LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"TelvoZo\Egcobox\EgcoboxError.log");
    }
}
