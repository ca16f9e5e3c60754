/*
 * Runs MainForm as the program's only window until it closes, on an MTA thread.
 */
using System;
using System.Windows.Forms;

namespace DllController
{
    static class Program
    {
        [MTAThread]
        static void Main()
        {
            Application.Run(new DllController.MainForm());
        }
    }
}
