/*
 * Shows one shared, always-on-top window that tells the user to wait, drawing either an embedded
 * bitmap or a bordered text fallback. The single instance is built when the class is first used.
 * Callers on any thread show or hide it through ShowWait and HideWait, which hop to the window's
 * thread when needed. A one-second timer repaints the window only while it is the active window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Toolbox
{
    public sealed partial class WaitForm : Form
    {
        private const string WAIT_IMG_NAME = "imgWait.bmp";

        /// <summary>
        /// Created during type initialization, so the first use of the class builds the window and
        /// loads its image.
        /// </summary>
        private static readonly WaitForm instance = new WaitForm();
        private readonly Font _font;
        private readonly Brush _brush;
        private readonly StringFormat _format;
        private readonly Rectangle _rect;
        private readonly Pen _pen;
        private readonly Image _waitImage;
        private int _count;

        private WaitForm()
        {
            InitializeComponent();
            // The handle belongs to the thread that builds the window, so that InvokeRequired
            // sends a ShowWait or HideWait from any other thread over to it.
            CreateHandle();
            _font = new Font("Tahoma", 9, FontStyle.Regular);
            _brush = new SolidBrush(ForeColor);
            _format = new StringFormat();
            _format.LineAlignment = StringAlignment.Center;
            _format.Alignment = StringAlignment.Center;
            // Computed from the designer size before any resize to the image, so it only frames
            // the text fallback.
            _rect = new Rectangle(0, 0, Width - 5, Height - 5);
            _pen = new Pen(Color.Black);
            _count = 0;
            _waitImage = ImgUtilities.GetBitmap(WAIT_IMG_NAME);
            // With an image, the window is resized to the bitmap and centred horizontally on the
            // primary screen's working area; without one, the designer size and colours stay.
            if (_waitImage != null)
            {
                this.BackColor = Color.White;
                this.Size = new System.Drawing.Size(_waitImage.Width, _waitImage.Height);
                this.Left = Screen.PrimaryScreen.WorkingArea.Width / 2 - this.Width / 2;
            }
        }

        public static WaitForm Instance
        {
            get { return instance; }
        }

        private void WaitForm_Paint(object sender, PaintEventArgs e)
        {
            if (_waitImage == null)
            {
                e.Graphics.DrawRectangle(_pen, _rect);
                e.Graphics.DrawString("Please Wait... ", _font, _brush, _rect, _format);
            }
            else
            {
                e.Graphics.DrawImage(_waitImage, 0, 0);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.Refresh();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            timer1.Enabled = true;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            timer1.Enabled = false;
        }

        #region Show/Hide Controls
        public delegate void ShowWaitDelgate();
        public void ShowWait()
        {
            if (InvokeRequired)
            {
                ShowWaitDelgate del = ShowWait;
                // BeginInvoke queues the call and returns at once, so the window may not be
                // visible yet when ShowWait returns.
                BeginInvoke(del);
                return;
            }
            base.Show();
        }

        public delegate void HideWaitDelgate();
        public void HideWait()
        {
            if (InvokeRequired)
            {
                HideWaitDelgate del = HideWait;
                BeginInvoke(del);
            }
            else
            {
                Hide();
            }
        }
        #endregion
    }
}
