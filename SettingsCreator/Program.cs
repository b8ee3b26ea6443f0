/*
 * Starts the Windows Forms message loop with a new frmCreator window.
 */
using System;
using System.Windows.Forms;

namespace SettingsCreator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmCreator());
        }
    }
}
