/*
 * A user control drawn entirely in OnPaint from a background bitmap, with a centred caption of one
 * or two lines. Pressing the mouse sets the state to DOWN and repaints with the DarkenBitmap
 * result; releasing the mouse restores the plain copy. The image comes from an embedded resource
 * found by name; if none is found, the control's Name is tried, and failing that a flat gray
 * bitmap is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Toolbox
{
    public sealed partial class ImgButton : UserControl
    {
        public static int DEFAULT_LINE1_Y = 47;
        public static int DEFAULT_LINE2_Y = 59;

        public enum State
        {
            UP = 0,
            DOWN = 1,
        }

        private string _caption;
        private State _myState;
        private Image _bgImage;
        private string _bgImageName;
        /// <summary>
        /// Vertical positions of the two caption lines; OnPaint may move both up, and the new
        /// values persist for later paints.
        /// </summary>
        public float Line1Y = DEFAULT_LINE1_Y;
        public float Line2Y = DEFAULT_LINE2_Y;

        public ImgButton()
        {
            InitializeComponent();
            _caption = "";
            BgImage = ImgUtilities.GetBitmap("DefaultIcon.bmp");
            _myState = State.UP;
            Size = new Size(76, 76);
            ForeColor = Color.White;
        }

        /// <summary>
        /// Left empty so the default background is not erased; OnPaint covers the area with the
        /// image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (BgImage == null)
            {
                // If neither the default icon nor any earlier SetImage found a bitmap, the
                // control's Name is tried as a resource name, with ".bmp" appended.
                SetImage(Name);
            }

            if (BgImage == null)
            {
                // The gray fallback is stored in BgImage, so it is drawn only once.
                BgImage = new Bitmap(ClientSize.Width, ClientSize.Height);
                using (Graphics canvas = Graphics.FromImage(BgImage))
                using (var brush = new SolidBrush(Color.FromArgb(100,100,100)))
                {
                    canvas.FillRectangle(brush, 0, 0, Width, Height);
                }
            }

            Image clone;
            switch (_myState)
            {
                case State.UP:
                    // The caption is drawn onto this copy, so it never builds up on BgImage
                    // itself.
                    clone = new Bitmap(BgImage);
                    break;
                case State.DOWN:
                    clone = ImgUtilities.DarkenBitmap(new Bitmap(BgImage));
                    break;
                default:
                    var size = ClientSize;
                    clone = new Bitmap(size.Width, ClientSize.Height);
                    break;
            }

            Graphics g = Graphics.FromImage(clone);
            var fnt = Font;
            var captionBrush = new SolidBrush(ForeColor);

            if (!string.IsNullOrEmpty(_caption))
            {
                var text = _caption.Trim();
                if (text.IndexOf("\n") >= 0)
                {
                    var line1 = text.Substring(0, text.IndexOf("\n"));
                    var line2 = text.Substring(text.IndexOf("\n") + 1);

                    line1 = LimitTextWidth(g, line1);
                    line2 = LimitTextWidth(g, line2);

                    var line1Size = g.MeasureString(line1, Font);
                    var line2Size = g.MeasureString(line2, Font);

                    if (Line2Y + line2Size.Height > ClientSize.Height)
                    {
                        Line2Y =  ClientSize.Height - line2Size.Height - 1;
                        Line1Y = Line2Y - line1Size.Height - 2;
                    }
                    g.DrawString(line1, fnt, captionBrush,
                        (ClientSize.Width - line1Size.Width) / 2, Line1Y);
                    g.DrawString(line2, fnt, captionBrush,
                        (ClientSize.Width - line2Size.Width) / 2, Line2Y);
                }
                else
                {
                    text = LimitTextWidth(g, text);
                    var size = g.MeasureString(text, Font);
                    // A single line is centred horizontally and sits 2 pixels above the bottom
                    // edge.
                    g.DrawString(text, fnt, captionBrush,
                        (ClientSize.Width - size.Width) / 2, ClientSize.Height - size.Height - 2);
                }
            }
            e.Graphics.DrawImage(clone, 0, 0);
            captionBrush.Dispose();
            g.Dispose();
            clone.Dispose();
        }

        /// <summary>
        /// Drops the last word and appends "..." until the text fits or has no space left. Example:
        /// a too-wide "Save all files" becomes "Save all..." and then "Save...", which is returned
        /// even if it is still too wide.
        /// </summary>
        private string LimitTextWidth(Graphics g, string text)
        {
            var sizeLine1 = g.MeasureString(text, Font);
            if (sizeLine1.Width > ClientSize.Width && text.IndexOf(" ") != -1)
            {
                return LimitTextWidth(g, text.Substring(0, text.LastIndexOf(" ")) + "...");
            }
            return text;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _myState = State.DOWN;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _myState = State.UP;
            Invalidate();
            base.OnMouseUp(e);
        }

        public void SetImage(string sName)
        {
            // An empty name keeps the current image; otherwise the GetBitmap result replaces it,
            // even when that result is null.
            if (sName == "")
            {
                return;
            }

            if (!sName.EndsWith(".bmp"))
            {
                sName += ".bmp";
            }

            BgImageName = sName;
            if (BgImage != null)
            {
                BgImage.Dispose();
            }
            BgImage = ImgUtilities.GetBitmap(sName);
        }

        public Image BgImage
        {
            get { return _bgImage; }
            set { _bgImage = value; }
        }

        public string BgImageName
        {
            get { return _bgImageName; }
            private set { _bgImageName = value; }
        }

        #region Accessors
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                // Off the owning thread, the new caption is stored but no repaint is requested.
                if (!InvokeRequired)
                {
                    Invalidate();
                }
            }
        }
        #endregion
    }
}
