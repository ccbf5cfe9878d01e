using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AutoClicker.Properties;
using Xunit;

namespace AutoClicker.Tests
{
    public class KeySelectFormTests
    {
        /// <summary>Raises the form's own key and mouse events.</summary>
        class Driven : KeySelectForm
        {
            public Control Label { get { return Controls["label1"]; } }
            public void Down(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
            public void Up(Keys key) { OnKeyUp(new KeyEventArgs(key)); }
            public void Press(MouseButtons button) { OnMouseDown(new MouseEventArgs(button, 1, 0, 0, 0)); }
            public void Release(MouseButtons button) { OnMouseUp(new MouseEventArgs(button, 1, 0, 0, 0)); }
        }

        static Driven NewForm(string language)
        {
            TempDataHome.Use();
            Settings.Default.Language = language;
            return new Driven();
        }

        [Fact]
        public void CtrlThenAEndsWithOkOnTheFirstRelease()
        {
            using (var form = NewForm("en"))
            {
                var label = form.Label;
                form.Down(Keys.ControlKey);
                form.Down(Keys.ControlKey);
                form.Down(Keys.A);
                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                form.Up(Keys.A);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(new List<Keys> { Keys.ControlKey, Keys.A }, form.PressedKeys);
                Assert.Equal("ControlKey + A", label.Text);
                Assert.Equal(Color.FromArgb(46, 204, 113), form.BackColor);
            }
        }

        [Fact]
        public void LeftButtonGivesLButtonAndUnknownButtonsAreIgnored()
        {
            using (var form = NewForm("en"))
            {
                form.Press(MouseButtons.None);
                Assert.Empty(form.PressedKeys);
                form.Press(MouseButtons.Left);
                form.Release(MouseButtons.Left);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(new List<Keys> { Keys.LButton }, form.PressedKeys);
            }
        }

        [Fact]
        public void LabelIsEnglishOnlyForEn()
        {
            using (var english = NewForm("en"))
                Assert.Equal("Press any\nkey or\nkey sequence", english.Label.Text);

            var neutral = new ComponentResourceManager(typeof(KeySelectForm)).GetString("label1.Text");
            using (var german = NewForm("de"))
                Assert.Equal(neutral, german.Label.Text);
            Assert.StartsWith("Drücke eine", neutral);
        }
    }
}
