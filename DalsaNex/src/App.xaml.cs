/*
 * Starts the application. It installs a last-chance handler that shows an unhandled exception's
 * message and stack trace and then exits with code 1. It forces software rendering, stores the
 * first command-line argument in Properties and opens the basic_settup window.
 */
using System;
using System.Windows;
using System.Linq;

namespace DalsaNex
{
    /// <summary>
    /// App의 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            
            if (e.Args != null && e.Args.Count() > 0)
            {
                // Later code can read the first argument under this key; when no arguments are
                // passed, the key is never set.
                this.Properties["ArbitraryArgName"] = e.Args[0];
            }

            base.OnStartup(e);

            basic_settup bs = new basic_settup();

            bs.Show();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            System.Exception ex = (System.Exception)e.ExceptionObject;
            System.Windows.MessageBox.Show("Whoops! Please contact the developers with the following information:\n\n" + ex.Message + "\n" + ex.StackTrace, "Fatal Error", MessageBoxButton.OK);
            System.Environment.Exit(1);
        }        
    }
}
