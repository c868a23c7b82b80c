using System;
using System.Windows.Forms;

namespace JobManagerIMUpdate
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            JobManagerIMUpdate form = new JobManagerIMUpdate();
            //a silent run calls Application.Exit() inside the form's Load; under Mono Run then finds the form disposed
            try { Application.Run(form); }
            catch (ObjectDisposedException) when (form.IsDisposed) { }
        }
    }
}
