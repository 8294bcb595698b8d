/*
 * Replaces the standard message box with one shared, bordered, topmost dialog that has at most two
 * buttons. Show stores the button set, default button, text and caption on the single instance and
 * runs it modally. The Load handler then sizes and centres the window to fit the text, focuses the
 * default button, arranges the buttons and hides the wait window. Each button maps to a stored
 * DialogResult; assigning it closes the modal dialog, and that value becomes Show's return value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Toolbox
{
    public partial class LoggerMessageBox : Form
    {
        private static readonly LoggerMessageBox instance = new LoggerMessageBox();
        /// <summary>
        /// False while Load is laying out the dialog; button clicks that arrive during that time
        /// are ignored.
        /// </summary>
        private bool boFormReady; 
        /// <summary>
        /// The final width is capped at LIMIT_WIDTH and the height at LIMIT_HEIGHT, after both are
        /// raised to at least MIN_WIDTH and MIN_HEIGHT.
        /// </summary>
        private static int LIMIT_WIDTH = 290;
        private static int LIMIT_HEIGHT = 220;
        private static int MIN_WIDTH = 250;
        private static int MIN_HEIGHT = 150;

        /// <summary>
        /// The values btnOK and btnCancel return; Show sets them for each button set, for example
        /// Yes and No for YesNo.
        /// </summary>
        public DialogResult DialogResultOK;
        public DialogResult DialogResultCancel;
        public MessageBoxDefaultButton DefaultButton;
        public MessageBoxButtons DisplayButton;

        private LoggerMessageBox()
        {
            InitializeComponent();
        }

        private static LoggerMessageBox Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// When disabling, the panel is disabled before queued messages are pumped, so pending
        /// clicks reach a disabled panel. When enabling, messages are pumped first, so they are
        /// drained before the buttons accept input again.
        /// </summary>
        private void EnableControl(bool boEnable)
        {
            if (!boEnable)
            {
                this.pnlBottom.Enabled = false;
                Application.DoEvents();
            }
            else
            {
                Application.DoEvents();
                this.pnlBottom.Enabled = true;
            }
        }

        private delegate void MethodInvoker(bool okMode);

        public void ShowButtons(bool okMode)
        {
            if (InvokeRequired)
            {
                MethodInvoker del = ShowButtons;
                object[] info = new object[] { okMode };
                BeginInvoke(del, info);
                return;
            }

            btnCancel.Visible = !okMode;
            if (okMode)
            {
                // With one button, OK is centred on the form's outer width; otherwise it sits 2
                // pixels left of Cancel.
                btnOK.Left = (this.Width - btnOK.Width) / 2;
            }
            else
            {
                btnOK.Left = btnCancel.Location.X - (btnOK.Width + 2);
            }
        }

        /// <summary>
        /// Counts newline characters plus one: "a\nb" gives 2, and a string with no newline, even
        /// an empty one, gives 1.
        /// </summary>
        private static int CountLinesInString(string s)
        {
            int count = 1;
            int start = 0;
            while ((start = s.IndexOf('\n', start)) != -1)
            {
                count++;
                start++;
            }
            return count;
        }

        private void LoggerMessageBox_Load(object sender, EventArgs e)
        {
            boFormReady = false;
            EnableControl(false);

            {
                var sizeTitle = MeasureString(this.Text, this.Font);
                var sizeLabel = MeasureString(label1.Text, label1.Font);
                var width = sizeTitle.Width > sizeLabel.Width ? sizeTitle.Width : sizeLabel.Width;
                // Example: a label 400 wide and 14 high with a shorter title. Height starts at 30
                // + 14 + 65 = 109. The loop runs once (400, then 110, against 290) and adds 24,
                // giving 133. One text line adds 24 more, giving 157. Width 400 is capped to 290,
                // and 157 stays under 220.
                var height = 30 + sizeLabel.Height + 65;
                for (int i = width; i >= LIMIT_WIDTH; i -= LIMIT_WIDTH)
                {
                    height += sizeLabel.Height + 10;
                }

                height += CountLinesInString(label1.Text) * (sizeLabel.Height + 10);

                width = MIN_WIDTH > width ? MIN_WIDTH : width;
                height = MIN_HEIGHT > height ? MIN_HEIGHT : height;
                this.Width = LIMIT_WIDTH < width ? LIMIT_WIDTH : width;
                this.Height = LIMIT_HEIGHT < height ? LIMIT_HEIGHT : height;
                this.Top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
                this.Left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            }
            // Button3 or any other value leaves the focus unchanged.
            switch (DefaultButton)
            {
                case MessageBoxDefaultButton.Button1:
                    btnOK.Focus();
                    break;
                case MessageBoxDefaultButton.Button2:
                    btnCancel.Focus();
                    break;
            }

            ShowButtons(DisplayButton == MessageBoxButtons.OK);

            // Hides the shared wait window and activates this dialog.
            ControlUtilities.HideWaitScreen(this);
            EnableControl(true);
            boFormReady = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!boFormReady)
            {
                return;
            }
            EnableControl(false);
            DialogResult = DialogResultOK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (!boFormReady)
            {
                return;
            }
            EnableControl(false);
            DialogResult = DialogResultCancel;
        }

        public static DialogResult Show(string text)
        {
            return Show(text, "", MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defButton)
        {
            // The icon is accepted but not passed on, so no icon is shown.
            return Show(text, caption, buttons, defButton);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defButton)
        {
            var msg = Instance;
            // Only two buttons exist, so three-button sets throw before any field of the instance
            // is changed.
            if (buttons == MessageBoxButtons.AbortRetryIgnore || buttons == MessageBoxButtons.YesNoCancel)
            {
                throw new NotSupportedException();
            }

            msg.DisplayButton = buttons;
            msg.DefaultButton = defButton;

            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    msg.DialogResultOK = DialogResult.OK;
                    msg.DialogResultCancel = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.RetryCancel:
                    msg.DialogResultOK = DialogResult.Retry;
                    msg.DialogResultCancel = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    msg.DialogResultOK = DialogResult.Yes;
                    msg.DialogResultCancel = DialogResult.No;
                    break;
                // Covers MessageBoxButtons.OK, where only btnOK is visible and it returns OK.
                default:
                    msg.DialogResultOK = DialogResult.OK;
                    msg.DialogResultCancel = DialogResult.Cancel;
                    break;
            }

            msg.label1.Text = text;
            msg.Text = caption;
            return msg.ShowDialog();
        }

        private Size MeasureString(string str, Font font)
        {
            var g = CreateGraphics();
            var size = g.MeasureString(str, font);
            g.Dispose();
            // Rounds each dimension up, so 12.3 by 14.1 becomes 13 by 15.
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        private void LoggerMessageBox_Paint(object sender, PaintEventArgs e)
        {
            var rect = new Rectangle(0, 0, Width, Height);
            using (var pen = new Pen(Color.Black))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }
    }
}
