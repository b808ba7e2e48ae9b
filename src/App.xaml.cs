/*
 * Reads the picture folder and per-row count from the command line before any window exists, and
 * shows unhandled UI-thread exceptions in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kioskl
{
    public partial class App : Application
    {
        public App() 
        {
            string[] args = Environment.GetCommandLineArgs();
            
            // args[0] is the program path; args[1] must hold at least two '#'-separated parts, the
            // folder and then the per-row count, or this indexing throws.
            GlobalVars.imageFolder = args[1].Split('#')[0];
            GlobalVars.imagesPerRow = args[1].Split('#')[1];

            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled stays false, so WPF still treats the exception as unhandled after the box
            // closes.
            MessageBox.Show("Ex:" + e.Exception?.ToString(), "DEBUG - Exception");
        }
    }
}
