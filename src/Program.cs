/*
 * Starts the Windows Forms message loop on the main window.
 */
using System;
using System.Windows.Forms;

namespace HotWater
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
