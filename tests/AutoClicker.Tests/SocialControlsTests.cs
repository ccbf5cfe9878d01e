using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SocialControls;
using Xunit;

namespace AutoClicker.Tests
{
    public class SocialControlsTests
    {
        /// <summary>Puts a control in design mode.</summary>
        class DesignSite : ISite
        {
            public IComponent Component { get; set; }
            public IContainer Container { get { return null; } }
            public bool DesignMode { get { return true; } }
            public string Name { get; set; }
            public object GetService(Type serviceType) { return null; }
        }

        /// <summary>
        /// Shows the control on a form, so that its handle exists, with ThingUrl set and Compact
        /// on, then turns Compact off; checks the sizes, the hidden browser and the design-time
        /// bitmap.
        /// </summary>
        static void Check(UserControl button, Action<bool> setCompact, Size compactSize, Size fullSize)
        {
            using (var form = new Form())
            {
                setCompact(true);
                form.Controls.Add(button);
                form.Show();
                Assert.Equal(compactSize, button.Size);
                Assert.False(button.Controls[0].Visible);

                setCompact(false);
                Assert.Equal(fullSize, button.Size);
                Assert.False(button.Controls[0].Visible);
            }

            using (var bitmap = new Bitmap(fullSize.Width, fullSize.Height))
            using (var designed = (Control)Activator.CreateInstance(button.GetType()))
            {
                designed.Site = new DesignSite { Component = designed };
                designed.DrawToBitmap(bitmap, new Rectangle(Point.Empty, fullSize));
                var image = (Image)button.GetType().GetField("bgImage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(new Size(16, 16), image.Size);
            }
        }

        [Fact]
        public void FlattrButtonTakesItsSizesAndFindsItsBitmap()
        {
            var button = new FlattrButton { ThingUrl = "http://example.org/thing" };
            Check(button, compact => button.Compact = compact, new Size(109, 20), new Size(55, 62));
        }

        [Fact]
        public void FacebookLikeButtonTakesItsSizesAndFindsItsBitmap()
        {
            var button = new FacebookLikeButton { ThingUrl = "http://example.org/thing" };
            Check(button, compact => button.Compact = compact, new Size(110, 20), new Size(85, 62));
        }
    }
}
