/*
 * Allows one running instance by holding a named mutex, shows unhandled dispatcher exceptions in a
 * message box, and offers KillGC to end every process named "gc". OnStartup decides whether this
 * instance created the mutex. CanKillGC and _ownsMutex carry that decision to KillGC and OnExit,
 * so a second instance that is shutting down neither kills processes nor releases a mutex it does
 * not hold.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace gccWpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        const string MutexName = "gccWpfMutex";
        private Mutex _mutex;
        /// <summary>
        /// True only when this process created the mutex; releasing a mutex the thread does not own
        /// throws, so OnExit checks this first.
        /// </summary>
        private bool _ownsMutex;
        public bool CanKillGC { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            CanKillGC = true;
            _mutex = new Mutex(true, MutexName, out bool createdNew);
            _ownsMutex = createdNew;
            if (createdNew)
            {
                Current.DispatcherUnhandledException +=
                                    new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
                base.OnStartup(e);
            }
            else
            {
                CanKillGC = false;
                MessageBox.Show("Another instance of the application is already running.", "gccWpf", MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("An unhandled exception occurred: \n" + e.Exception.Message, MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
        }

        public void KillGC()
        {
            if (!CanKillGC)
            {
                return;
            }
            try
            {
                // Failures while listing or killing processes, such as a process that exits first,
                // are swallowed, so callers need no error handling of their own.
                Process[] procs = Process.GetProcessesByName("gc");

                foreach (Process process in procs)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                if (_ownsMutex)
                {
                    _mutex?.ReleaseMutex();
                }
            }
            finally
            { 
                base.OnExit(e);
            }
        }
    }
}
