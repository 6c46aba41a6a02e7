/*
 * Starts the WinForms app on an STA thread with MainForm as its main window. Before that, it sends
 * unhandled exceptions from the UI thread and from other threads to one error box showing the
 * exception type, message and stack trace.
 */
using System;
using System.Windows.Forms;

namespace DupeCat
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Both settings must come before any window is created, which is why they precede
            // Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += OnUnhandledThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledDomainException;
            Application.Run(new MainForm());
        }

        private static void OnUnhandledThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            ShowError("Unhandled UI error", e.Exception);
        }

        private static void OnUnhandledDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case ex is null and ShowError
            // shows "Unknown error".
            var ex = e.ExceptionObject as Exception;
            ShowError("Unhandled application error", ex);
        }

        private static void ShowError(string title, Exception ex)
        {
            MessageBox.Show(
                ex != null
                    ? ex.GetType().Name + ": " + ex.Message + "\n\n" + ex.StackTrace
                    : "Unknown error",
                "DupeCat — " + title,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
