using System;
using System.Linq;
using System.Windows.Forms;

namespace HostMonitor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. The argument -debug makes the checkers write
        /// to the console.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HostMonitor(args.Contains("-debug")));
        }
    }
}
