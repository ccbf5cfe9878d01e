/*
 * Runs a modal dialog that records a key or key chord, counting mouse buttons as keys, and closes
 * with OK once the keys are released. keyDown appends each distinct key in press order and shows
 * them joined by " + ", while a counter tracks presses. keyUp lowers that counter and finishes
 * when at most one recorded key is still held. A half-transparent black maximized form, shown at
 * construction, darkens the screen and is disposed when the dialog closes. Callers read
 * PressedKeys after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AutoClicker
{
    internal partial class KeySelectForm : Form
    {
        public List<Keys> PressedKeys { get { return keysPressed; } }

        List<Keys> keysPressed = new List<Keys>();
        int numKeysDown = 0;
        Form overlay;

        public KeySelectForm()
        {
            InitializeComponent();

            // This stays Cancel unless keyUp finishes the capture, so closing the dialog any other
            // way reports Cancel.
            DialogResult = DialogResult.Cancel;

            this.BackColor = Color.FromArgb(243, 156, 18);

            // Only "en" replaces the label text; other languages keep the text from the form's
            // resources.
            string lang = Properties.Settings.Default.Language;
            if (lang == "en")
                this.label1.Text = "Press any\nkey or\nkey sequence";

            // Overlay for making color darker
            overlay = new Form
            {
                Opacity = 0.5,
                WindowState = FormWindowState.Maximized,
                BackColor = Color.Black,
                FormBorderStyle = FormBorderStyle.None
            };

            overlay.Show();
        }

        private void KeySelectForm_KeyDown(object sender, KeyEventArgs e)
        {
            keyDown(e.KeyCode);
        }

        private void KeySelectForm_KeyUp(object sender, KeyEventArgs e)
        {
            keyUp(e.KeyCode);
        }

        private void keyDown(Keys key)
        {
            // Keys.None and keys already recorded are ignored, so auto-repeat while a key is held
            // adds nothing and does not raise the counter.
            if (key == Keys.None || keysPressed.Contains(key))
                return;    

            keysPressed.Add(key);
            numKeysDown++;

            var strings = new string[keysPressed.Count];
            for (int i = 0; i < strings.Length; i++)
            {
                strings[i] = keysPressed[i].ToString();
            }

            this.label1.Text = string.Join(" + ", strings);
        }

        private void keyUp(Keys key)
        {
            // Only releases of recorded keys count, so Keys.None or a key held before the dialog
            // opened cannot end it.
            if (!keysPressed.Contains(key))
                return;

            numKeysDown--;

            // For example, pressing Ctrl then A gives a count of 2, and releasing A drops it to 1,
            // so the dialog closes with Ctrl + A; a single key closes at count 0.
            if (numKeysDown <= 1)
            {
                this.BackColor = Color.FromArgb(46, 204, 113);
                this.Invalidate();
                // DoEvents lets the green color paint before the thread sleeps for half a second,
                // so the user sees the confirmation before Close.
                System.Windows.Forms.Application.DoEvents();

                DialogResult = DialogResult.OK;
                System.Threading.Thread.Sleep(500);
                Close();
            } 
        }

        private void KeySelectForm_MouseDown(object sender, MouseEventArgs e)
        {
            keyDown(mouseBtnToKey(e.Button));
        }

        private static Keys mouseBtnToKey(MouseButtons btn)
        {
            switch (btn)
            {
                case MouseButtons.Left:
                    return Keys.LButton;
                case MouseButtons.Middle:
                    return Keys.MButton;
                case MouseButtons.Right:
                    return Keys.RButton;
                case MouseButtons.XButton1:
                    return Keys.XButton1;
                case MouseButtons.XButton2:
                    return Keys.XButton2;
                default:
                    // Unmapped buttons return Keys.None, which keyDown ignores.
                    return Keys.None;
            }
        }

        private void KeySelectForm_MouseUp(object sender, MouseEventArgs e)
        {
            keyUp(mouseBtnToKey(e.Button));
        }

        private void KeySelectForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            overlay.Dispose();
        }
    }
}
