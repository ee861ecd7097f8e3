using System;
using System.Windows.Forms;

namespace MSIPatchBuilder
{
    static class Program
    {
        /// <summary>
        /// Opens the project file named on the command line and builds its patch in the Build
        /// Progress window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            GlobalExceptionHandler.Initialize(GlobalExceptionHandler.Mode.Client);

            PatchBuilderConfiguration configuration = PatchBuilderConfiguration.Open(args[0]);
            new OpenFileHistory().Add(args[0]);
            new BuildProgress().Build(configuration);
        }
    }
}
