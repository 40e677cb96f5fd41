/*
 * Installs a handler for unhandled UI-thread exceptions and removes the Alt+Left back-navigation
 * gesture before the main window opens. The handler shows the message, appends it to a log file
 * beside the executable, and keeps the app running.
 */
using NPOI.HSSF.UserModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WR3PR
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed before base.OnStartup, so exceptions raised while the main window loads
            // are also caught.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            //清除后退组合键,即alt+左方向
            NavigationCommands.BrowseBack.InputGestures.Clear();
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
            base.OnStartup(e);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("Unhandled exception occurred: \n" + e.Exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            // The append flag adds each entry to the existing log.
            using (StreamWriter errorLogger = new StreamWriter(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error_Log.txt"), true))
            {
                errorLogger.WriteLine(DateTime.Now + "-----\n" + "Exception：" + e.Exception.Source + "\n-----Message:" + e.Exception.Message + "\n");
            }

            // Marking it handled stops WPF from terminating the application.
            e.Handled = true;
        }
    }
}
