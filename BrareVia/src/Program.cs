/*
 * Entry point that turns on visual styles and runs FormMain's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;
 
namespace BrareVia
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
