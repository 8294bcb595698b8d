/*
 * One shared, bordered, topmost dialog that asks the user to type a value on the on-screen keyboard.
 * SetTitle and SetMode prepare the single instance, TextBoxText holds the typed text (the
 * keyboard's TextBox), and ShowDialog runs it modally: OK returns DialogResult.OK, Cancel
 * DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Toolbox
{
    public partial class InputForm : Form
    {
        /// <summary>
        /// Created once when the class is first used. The private constructor makes Instance the
        /// only form, so title, mode and typed text persist between uses unless a caller resets
        /// them.
        /// </summary>
        private static readonly InputForm instance = new InputForm();

        private InputForm()
        {
            InitializeComponent();
        }

        public static InputForm Instance
        {
            get { return instance; }
        }

        public void SetTitle(string title)
        {
            lblTitle.Text = title;
            Text = title;
        }

        public void SetMode(CustomKeyboard.Mode mode)
        {
            ctlKeyboard.SetMode(mode);
        }

        public string TextBoxText
        {
            get { return ctlKeyboard.TextBox.Text; }
            set { ctlKeyboard.TextBox.Text = value; }
        }

        private void InputForm_Load(object sender, EventArgs e)
        {
            // Centres the form in the working area: a width of 480 minus 325 gives Left 77 after
            // integer division.
            this.Top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
            this.Left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            ControlUtilities.HideWaitScreen(this);
            ctlKeyboard.TextBox.Focus();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog and becomes ShowDialog's return value.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void InputForm_Paint(object sender, PaintEventArgs e)
        {
            // With no border style, this 1-pixel frame is the only outline. Width - 1 and Height -
            // 1 keep the right and bottom edges inside the form.
            e.Graphics.DrawRectangle(new Pen(Color.Black), new Rectangle(0, 0, Width - 1, Height - 1));
        }

        #region Designer
        private Label lblTitle;
        private CustomKeyboard ctlKeyboard;
        private Panel pnlBottom;
        public ImgButton btnOK;
        public ImgButton btnCancel;

        /// <summary>
        /// Docking is laid out starting from the last added control, so pnlBottom and lblTitle take
        /// their edges first and ctlKeyboard fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.ctlKeyboard = new Toolbox.CustomKeyboard();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnOK = new Toolbox.ImgButton();
            this.btnCancel = new Toolbox.ImgButton();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            //
            //lblTitle
            //
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(325, 20);
            //
            //ctlKeyboard
            //
            this.ctlKeyboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctlKeyboard.Name = "ctlKeyboard";
            this.ctlKeyboard.Size = new System.Drawing.Size(325, 178);
            //
            //pnlBottom
            //
            this.pnlBottom.BackColor = System.Drawing.Color.White;
            this.pnlBottom.Controls.Add(this.btnCancel);
            this.pnlBottom.Controls.Add(this.btnOK);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(325, 35);
            //
            //btnOK
            //
            this.btnOK.Caption = "OK";
            this.btnOK.Location = new System.Drawing.Point(203, 3);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(58, 30);
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            //btnCancel
            //
            this.btnCancel.Caption = "Cancel";
            this.btnCancel.Location = new System.Drawing.Point(263, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(58, 30);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            //InputForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96.0F, 96.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(325, 233);
            this.ControlBox = false;
            this.Controls.Add(this.ctlKeyboard);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pnlBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "InputForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.InputForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.InputForm_Paint);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
