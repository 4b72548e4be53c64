using System;
using System.Threading;
using System.Windows.Forms;
using BriteNia.Utilities;

namespace BriteNia.PronunciationEditor
{
    static class Program
    {
        private static Mutex mutex;
        
        /// <summary>
        /// Main method for this class, will launch the win32 application
        /// with initial error trapping
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool mutexCreated;
            // The named mutex keeps the program to one instance. A second start finds the name
            // taken, shows a message and returns before any window is created.
            mutex = new Mutex(true, "WelleMex.exe", out mutexCreated);
            
            if (!mutexCreated)
            {
                MessageBox.Show("WelleMex.exe is already running.");
                return;
            }
            
            // Add the event handler for handling non-UI thread exceptions to the event. 
            // Add the event handler for handling UI thread exceptions to the event.
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(PEExceptionHandler);
            // Both handlers show the full exception text and end the process with exit code -1. No
            // unhandled exception, on the UI thread or any other, lets the program keep running.
            Application.ThreadException +=
       				new ThreadExceptionEventHandler(Application_ThreadException);
                    
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until the main window closes, and the mutex stays owned by this instance
            // for that whole time.
            Application.Run(new PEWindow());
            
            //don't remove!!
            System.GC.KeepAlive(mutex);
        }
        
        /// <summary>
        /// This handles the execption thrown while in the app
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;

            GUIUtils.ShowError("Exception caught: " + ex.Message + "\n" + ex.ToString(), "Application will exit");
            Environment.Exit(-1);
        }


        /// <summary>
        /// This handles the exception sent by the runtime
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PEExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception) e.ExceptionObject;
            
            // IsTerminating only changes the message; the process is ended either way.
            string details = (e.IsTerminating)?"Application is terminating":
        		"Application is in an unconsistent state";
        	
            GUIUtils.ShowError("Exception caught: " + ex.Message + "\n" + ex.ToString(), details);
            Environment.Exit(-1);
        }
    }
}
