/*
 * Starts the Windows Forms app: it stores the executable's folder, with a trailing separator, in
 * Config.Path and runs the main form until it closes.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace SydeTix
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Config.Path = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar;
                Application.Run(new FormMain());
            }

            catch (FileNotFoundException ex)
            {
                // A missing file is shown in a message box and then rethrown.
                MessageBox.Show(ex.Message);
                throw ex;
            }
        }
    }
}
