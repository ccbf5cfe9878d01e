using System;
using System.Windows.Forms;

namespace AutoClicker
{
    static class Program
    {
        /// <summary>
        /// Asks for a key or key sequence and writes it to standard output, e.g. "ControlKey + A".
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            using (var form = new KeySelectForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                    Console.WriteLine(string.Join(" + ", form.PressedKeys));
            }

            Properties.Settings.Default.Save();
        }
    }
}
