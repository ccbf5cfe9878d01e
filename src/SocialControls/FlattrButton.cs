/*
 * Hosts a WebBrowser that shows Flattr's button for ThingUrl, sized 109×20 when compact and 55×62
 * otherwise. The setters call updateBtn, which resizes, hides the browser and navigates to the
 * button URL; DocumentCompleted colors the page with BackColor, gives every element a pointer
 * cursor and shows the browser. Load repeats updateBtn because it returns early before the handle
 * exists, and design mode draws the toolbox bitmap centered.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Text;

namespace SocialControls {
    [ToolboxBitmap(typeof(FlattrButton), "Flattr16.bmp")]
    internal partial class FlattrButton : UserControl {
        static Image bgImage;

        string thingUrl;
        bool compact;

        /// <summary>
        /// An empty ThingUrl leaves the browser hidden; the thing URL is escaped, so its own query
        /// characters cannot split the request.
        /// </summary>
        void updateBtn() {
            if (!this.IsHandleCreated) return;

            this.Size = compact ? new Size(109, 20) : new Size(55, 62);
            webBrowser.Hide();

            if (!string.IsNullOrEmpty(thingUrl)) {
                StringBuilder urlBuilder = new StringBuilder("http://api.flattr.com/button/view/?url=");
                urlBuilder.Append(Uri.EscapeDataString(thingUrl));
                if (compact) urlBuilder.Append("&button=compact");

                webBrowser.Navigate(urlBuilder.ToString());
            }
        }

        [Category("Flattr")]
        [Browsable(true)]
        [Bindable(true)]
        [DefaultValue("")]
        [Description("Thing URL")]
        public string ThingUrl {
            get { return thingUrl; }
            set {
                // Equal values return early so the button is not reloaded.
                if (thingUrl == value) return;

                thingUrl = value;
                updateBtn();
            }
        }

        [Category("Flattr")]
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

        public FlattrButton() {
            InitializeComponent();
        }

        /// <summary>
        /// Documents whose Uri has no port return early, so only the loaded button page gets styled
        /// and shown.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            WebBrowser btn = (WebBrowser)sender;

            if (btn.Document.Url.Port == -1)  // a trick to hide url when navigating
                return;

            Color col = this.BackColor;

            StringBuilder bgCol = new StringBuilder("background-color:rgb(");
            bgCol.Append(col.R); bgCol.Append(',');
            bgCol.Append(col.G); bgCol.Append(',');
            bgCol.Append(col.B); bgCol.Append("); cursor:pointer;");

            btn.Document.Body.Style = bgCol.ToString();
            btn.Document.BackColor = col;

            // Appends the pointer style to every element, because the body rule alone is
            // overridden by child elements that set their own cursor.
            foreach (HtmlElement elem in btn.Document.Body.All)
                elem.Style += "cursor:pointer;";

            webBrowser.Show();
        }

        private void FlattrButton_Load(object sender, EventArgs e) {
            updateBtn();
        }

        /// <summary>
        /// The image is loaded once into the static field and centered by halving the size
        /// difference between control and image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);

            if (DesignMode) {
                if (bgImage == null)
                    bgImage = ToolboxBitmapAttribute.GetImageFromResource(typeof(FlattrButton), "Flattr16.bmp", false);

                Point pt = (Point)(this.Size - bgImage.Size);
                pt.X /= 2; pt.Y /= 2;

                e.Graphics.DrawImage(bgImage, pt);
            }
        }
    }
}
