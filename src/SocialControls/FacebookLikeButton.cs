/*
 * Hosts a WebBrowser that shows Facebook's like plugin for ThingUrl. Each property setter that
 * changes a value calls updateBtn, which resizes the control, hides the browser and navigates to a
 * plugin URL built from the properties; DocumentCompleted then paints the page in the control's
 * BackColor and shows the browser. updateBtn does nothing before the window handle exists, so Load
 * calls it again once it does. In design mode the toolbox bitmap is drawn centered on the
 * background.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Globalization;

namespace SocialControls {
    [ToolboxBitmap(typeof(FacebookLikeButton), "Facebook16.bmp")]
    internal partial class FacebookLikeButton : UserControl {
        /// <summary>
        /// Shared by all instances and loaded on the first design-mode paint.
        /// </summary>
        static Image bgImage;

        string thingUrl;
        bool compact;
        Verbs verb;
        ColorSchemes colorscheme;

        /// <summary>
        /// Compact gives 110×20 with layout button_count and button=compact, otherwise 85×62 with
        /// box_count; width and height repeat the new size, and a culture of en-US becomes locale
        /// en_US. An empty ThingUrl leaves the browser hidden.
        /// </summary>
        void updateBtn() {
            if (!this.IsHandleCreated) return;

            this.Size = compact ? new Size(110, 20) : new Size(85, 62);
            webBrowser.Hide();

            if (!string.IsNullOrEmpty(thingUrl)) {
                StringBuilder urlBuilder = new StringBuilder("http://www.facebook.com/plugins/like.php?href=");
                urlBuilder.Append(Uri.EscapeDataString(thingUrl));
                urlBuilder.Append("&layout="); urlBuilder.Append(compact ? "button_count" : "box_count");
                urlBuilder.Append("&show_faces=false");
                urlBuilder.Append("&width="); urlBuilder.Append(this.Width);
                urlBuilder.Append("&height="); urlBuilder.Append(this.Height);
                urlBuilder.Append("&action="); urlBuilder.Append(verb.ToString().ToLower());
                urlBuilder.Append("&colorscheme="); urlBuilder.Append(colorscheme.ToString().ToLower());
                if (compact) urlBuilder.Append("&button=compact");
                urlBuilder.Append("&locale="); urlBuilder.Append(CultureInfo.CurrentUICulture.IetfLanguageTag.Replace('-', '_'));

                // Sends ThingUrl as the Referer header alongside the request.
                webBrowser.Navigate(urlBuilder.ToString(), "_self", null, "Referer: " + thingUrl);
            }
        }

        [Category("Facebook Like")]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue("")]
        [Description("Thing URL")]
        public string ThingUrl {
            get { return thingUrl; }
            set {
                // Equal values return early so the page is not reloaded for nothing.
                if (thingUrl == value) return;

                thingUrl = value;
                updateBtn();
            }
        }

        [Category("Facebook Like")]
        [Browsable(true)]
        [Bindable(true)]
        [Description("Compact Button")]
        [DefaultValue(false)]
        public bool Compact {
            get { return compact; }
            set {
                if (compact == value) return;

                compact = value;
                updateBtn();
            }
        }

        [Category("Facebook Like")]
        [Browsable(true)]
        [Bindable(true)]
        [Description("Verb")]
        [DefaultValue(Verbs.Like)]
        public Verbs Verb {
            get { return verb; }
            set {
                if (verb == value) return;

                // Enum names are lowercased into the query, so Recommend becomes action=recommend.
                verb = value;
                updateBtn();
            }
        }

        [Category("Facebook Like")]
        [Browsable(true)]
        [Bindable(true)]
        [Description("Verb")]
        [DefaultValue(ColorSchemes.Light)]
        public ColorSchemes ColorScheme {
            get { return colorscheme; }
            set {
                if (colorscheme == value) return;

                colorscheme = value;
                updateBtn();
            }
        }

        public FacebookLikeButton() {
            InitializeComponent();
        }

        public enum ColorSchemes {
            Light,
            Dark
        }

        public enum Verbs {
            Like,
            Recommend
        }

        /// <summary>
        /// Documents whose Uri has no port return early, keeping the browser hidden until the
        /// plugin page loads.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            WebBrowser btn = (WebBrowser)sender;

            if (btn.Document.Url.Port == -1)  // a trick to hide url when navigating
                return;

            Color col = this.BackColor;

            // A BackColor of (240,240,240) produces "background-color:rgb(240,240,240);", so the
            // page blends with the control.
            StringBuilder bgCol = new StringBuilder("background-color:rgb(");
            bgCol.Append(col.R); bgCol.Append(',');
            bgCol.Append(col.G); bgCol.Append(',');
            bgCol.Append(col.B); bgCol.Append(");");

            btn.Document.Body.Style = bgCol.ToString();
            btn.Document.BackColor = col;

            webBrowser.Show();
        }

        private void FacebookLikeButton_Load(object sender, EventArgs e) {
            updateBtn();
        }

        /// <summary>
        /// The cached image is centered by halving the leftover space: for a w×h image the offset
        /// is ((Width−w)/2, (Height−h)/2).
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);

            if (DesignMode) {
                if (bgImage == null)
                    bgImage = ToolboxBitmapAttribute.GetImageFromResource(typeof(FacebookLikeButton), "Facebook16.bmp", false);

                Point pt = (Point)(this.Size - bgImage.Size);
                pt.X /= 2; pt.Y /= 2;

                e.Graphics.DrawImage(bgImage, pt);
            }
        }
    }
}
