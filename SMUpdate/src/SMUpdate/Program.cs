/*
 * Entry point that enables visual styles and runs a Form1 built from the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace SMUpdate
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(String[] arg)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(arg));
        }
    }
}
