/*
 * A full-screen picker that lists the files in InitialDirectory matching each '|'-separated
 * pattern in Filter. The user can pick one and press OK, or press Browse and choose through
 * OpenFileDialogEx. The chosen path ends up in FileName and the outcome in DialogResult. The
 * caller must set InitialDirectory and Filter before the form loads, because the Load handler
 * reads them. _isFormReady makes the button handlers ignore clicks until loading is done, and
 * EnableControl disables the button panel while a handler works.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using UpdaterUI.Utilities;
using Toolbox;

namespace UpdaterUI.Forms
{
    public partial class BrowseFileDialog : Form
    {
        /// <summary>
        /// Set only at the end of the Load handler; until then every button handler returns at
        /// once.
        /// </summary>
        private bool _isFormReady;
        public string FileName { get; private set; }
        public string InitialDirectory { get; set; }
        public string Filter { get; set; }

        public BrowseFileDialog()
        {
            InitializeComponent();
            // FileName starts empty and is filled only by OK or Browse.
            this.FileName = string.Empty;
        }

        /// <summary>
        /// Order: buttons disabled, list filled, list sized to its items, form maximized, buttons
        /// enabled, clicks accepted.
        /// </summary>
        private void BrowseFileDialog_Load(object sender, EventArgs e)
        {
            // load progress should be shown, disable control
            EnableControl(false);

            // populate files
            PopulateFiles();

            // resize the list box
            RefreshScrollListbox(lbFiles, panel1, this);

            //  Maximize the Form screen 
            this.WindowState = FormWindowState.Maximized;

            // enable control
            EnableControl(true);

            _isFormReady = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!_isFormReady)
                return;

            // disable control
            EnableControl(false);
            try
            {

                // the the selected path
                this.FileName = "";
                // SelectedIndex is -1 when nothing is selected, so FileName stays empty and the
                // prompt below is shown.
                if (lbFiles.SelectedIndex >= 0)
                {
                    this.FileName = (string)lbFiles.Items[lbFiles.SelectedIndex];
                }

                //  if user clicked on OK button without selecting the file then prompt
                if (String.IsNullOrEmpty(this.FileName))
                {
                    DialogResult result = MessageBox.Show(@"Please select a file before clicking OK.");
                    if (result == DialogResult.Abort)
                    {
                        this.DialogResult = DialogResult.Abort;
                    }

                    // Returning without setting DialogResult keeps the dialog open so the user can
                    // choose again.
                    return;
                }

                // if file does not exist
                if (!File.Exists(this.FileName))
                {
                    DialogResult result = MessageBox.Show(this.FileName + " could not be found. Please make sure that the file exists.");
                    if (result == DialogResult.Abort)
                    {
                        this.DialogResult = DialogResult.Abort;
                    }

                    return;
                }

                // Setting DialogResult on a form shown modally closes it.
                this.DialogResult = DialogResult.OK;
            }
            finally
            {
                // enable control
                EnableControl(true);
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (!_isFormReady)
                return;

            // disable control
            EnableControl(false);

            // browse dialogs
            OpenFileDialogEx browseDialog = null;

            try
            {
                // open file dialog
                browseDialog = new OpenFileDialogEx(this.InitialDirectory, this.Filter);
                DialogResult result = browseDialog.ShowDialog();

                if (DialogResult.OK == result)
                {
                    this.FileName = browseDialog.FileName;
                    // A file picked through Browse is accepted without the existence check that OK
                    // performs.
                    this.DialogResult = DialogResult.OK;
                }
                else if (DialogResult.Abort == result)
                {
                    this.DialogResult = DialogResult.Abort;
                }
            }
            finally
            {
                // Disposes the reference
                if (browseDialog != null)
                {
                    // Disposed in finally, so this also happens if ShowDialog throws.
                    browseDialog.Dispose();
                }

                //enable control
                EnableControl(true);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (!_isFormReady)
                return;

            // disable control
            EnableControl(false);

            //  close the file dialog
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// If the directory is missing, the list is empty and nothing is selected; when it exists,
        /// Filter must not be null. Each piece, for example "*.bin" from "*.bin|*.hex", is used as
        /// a search pattern, so a file matching two pieces is listed twice.
        /// </summary>
        private void PopulateFiles()
        {
            //remove existing release notes
            lbFiles.DataSource = null;

            //get files
            List<string> files = new List<string>();
            if (Directory.Exists(this.InitialDirectory))
            {
                foreach (string filter in this.Filter.Split('|'))
                {
                    string[] filesByFilter = Directory.GetFiles(this.InitialDirectory, filter);
                    files.AddRange(filesByFilter);
                }
            }

            //assign the new release notes file
            lbFiles.DataSource = files;

            //select the first item
            if (files.Count > 0)
            {
                lbFiles.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Height is the item count times the first item's height plus 3; width is the widest item
        /// plus 15. For 10 items 13 pixels high on a 318×215 panel with a 400-pixel widest item,
        /// only the width is too large, so the list becomes 205 high and 400 wide.
        /// </summary>
        public static void RefreshScrollListbox(ListBox listbox, Panel p, Form f)
        {
            int maxWidth = 0, VmaxHeight = 0;
            System.Drawing.Graphics g = f.CreateGraphics();

            //get height
            if (listbox.Items.Count > 0)
            {
                VmaxHeight = (int)(listbox.Items.Count * (g.MeasureString(listbox.Items[0].ToString(), listbox.Font).Height + 3f));
            }

            //get width
            for (int i = 0; i < listbox.Items.Count; i++)
            {
                int itemWidth = (int)g.MeasureString(listbox.Items[i].ToString(), listbox.Font).Width + 15;
                if (maxWidth < itemWidth)
                    maxWidth = itemWidth;
            }
            if (p.Height < VmaxHeight && p.Width < maxWidth)
            {
                listbox.Height = VmaxHeight;
                listbox.Width = maxWidth;
            }
            else if (p.Height < VmaxHeight)
            {
                listbox.Height = VmaxHeight;
                listbox.Width = p.Width - 15;
            }
            else if (p.Width < maxWidth)
            {
                listbox.Height = p.Height - 10;
                listbox.Width = maxWidth;
            }
            else
            {
                listbox.Height = p.Height;
                listbox.Width = p.Width;
            }

            p.AutoScrollPosition = new System.Drawing.Point(p.AutoScrollPosition.X + p.Width, p.AutoScrollPosition.Y + p.Width);
            g.Dispose();
        }

        /// <summary>
        /// Messages are pumped while the panel is disabled, both right after disabling it and
        /// before enabling it again, so clicks queued during the work reach disabled buttons.
        /// </summary>
        private void EnableControl(bool enable)
        {
            if (!enable)
            {
                pnlButton.Enabled = false;
                Application.DoEvents();
            }
            else
            {
                Application.DoEvents();
                pnlButton.Enabled = true;
            }
        }
    }
}
