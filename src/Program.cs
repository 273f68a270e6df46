/*
 * Starts the Windows Forms message loop with a Browse window as the main form.
 */
using System;
using System.Windows.Forms;

namespace vrviewer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Browse());
        }
    }
}
