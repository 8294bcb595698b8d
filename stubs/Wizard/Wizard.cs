/*
 * Stand-in for the outside WinForms wizard framework the updater's pages are written against (no
 * registry serves it). Only the members the pages call: a WizardSheet form that shows one page at
 * a time with Back / Next / Finish / Cancel buttons, the WizardPage base with its cancellable
 * SetActive, WizardNext, WizardBack and WizardFinish events, InternalWizardPage with a banner at
 * its top, and WizardBanner. A cancelled SetActive skips that page in the direction of travel; a
 * cancelled WizardNext, WizardBack or WizardFinish keeps the page; Finish not cancelled closes the
 * sheet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard
{
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4
    }

    public class WizardSheet : Form
    {
        private readonly List<WizardPage> _pages = new List<WizardPage>();
        private readonly Panel _pagePanel = new Panel();
        private readonly Button _backButton = new Button();
        private readonly Button _nextButton = new Button();
        private readonly Button _finishButton = new Button();
        private readonly Button _cancelButton = new Button();
        private int _activeIndex = -1;

        public WizardSheet()
        {
            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            AddButton(buttonPanel, _cancelButton, "Cancel", 246, (s, e) => Close());
            AddButton(buttonPanel, _finishButton, "Finish", 166, (s, e) => PressButton(WizardButtons.Finish));
            AddButton(buttonPanel, _nextButton, "Next >", 86, (s, e) => PressButton(WizardButtons.Next));
            AddButton(buttonPanel, _backButton, "< Back", 6, (s, e) => PressButton(WizardButtons.Back));
            _pagePanel.Dock = DockStyle.Fill;
            Controls.Add(_pagePanel);
            Controls.Add(buttonPanel);
            ClientSize = new Size(320, 237);
            Load += (s, e) => { if (_activeIndex < 0) SetActivePage(0); };
        }

        private static void AddButton(Panel panel, Button button, string text, int left, EventHandler click)
        {
            button.Text = text;
            button.SetBounds(left, 4, 70, 24);
            button.Click += click;
            panel.Controls.Add(button);
        }

        public IList<WizardPage> Pages
        {
            get { return _pages; }
        }

        public WizardPage ActivePage
        {
            get { return _activeIndex >= 0 ? _pages[_activeIndex] : null; }
        }

        /// <summary>
        /// Shows the page at index, or the next page in the direction of travel whose SetActive
        /// is not cancelled; when there is none the current page stays.
        /// </summary>
        public void SetActivePage(int index)
        {
            int step = index < _activeIndex ? -1 : 1;
            for (; index >= 0 && index < _pages.Count; index += step)
            {
                WizardPage page = _pages[index];
                if (page.Parent != _pagePanel)
                {
                    page.Dock = DockStyle.Fill;
                    _pagePanel.Controls.Add(page);
                }
                int previous = _activeIndex;
                _activeIndex = index;
                Show(page);
                bool activated = page.RaiseSetActive();
                if (activated || _activeIndex != index)
                    return; // shown, or the page moved on while it was being activated
                _activeIndex = previous;
                if (previous >= 0)
                    Show(_pages[previous]);
            }
        }

        /// <summary>
        /// Shows one page and hides the others; a page is shown before its SetActive is raised.
        /// </summary>
        private void Show(WizardPage page)
        {
            foreach (WizardPage other in _pages)
            {
                other.Visible = other == page;
            }
        }

        public void SetWizardButtons(WizardButtons buttons)
        {
            _backButton.Enabled = (buttons & WizardButtons.Back) != 0;
            _nextButton.Enabled = (buttons & WizardButtons.Next) != 0;
            _finishButton.Enabled = (buttons & WizardButtons.Finish) != 0;
        }

        /// <summary>
        /// Acts as if the button was pressed, whether it is enabled or not.
        /// </summary>
        public void PressButton(WizardButtons buttons)
        {
            WizardPage page = ActivePage;
            if (page == null)
                return;
            if ((buttons & WizardButtons.Finish) != 0)
            {
                if (page.Raise(page.WizardFinishHandlers))
                    Close();
            }
            else if ((buttons & WizardButtons.Next) != 0)
            {
                int from = _activeIndex;
                if (page.Raise(page.WizardNextHandlers) && _activeIndex == from)
                    SetActivePage(from + 1);
            }
            else if ((buttons & WizardButtons.Back) != 0)
            {
                int from = _activeIndex;
                if (page.Raise(page.WizardBackHandlers) && _activeIndex == from)
                    SetActivePage(from - 1);
            }
        }
    }

    public class WizardPage : UserControl
    {
        internal CancelEventHandler WizardNextHandlers;
        internal CancelEventHandler WizardBackHandlers;
        internal CancelEventHandler WizardFinishHandlers;

        public event CancelEventHandler SetActive;

        public event CancelEventHandler WizardNext
        {
            add { WizardNextHandlers += value; }
            remove { WizardNextHandlers -= value; }
        }

        public event CancelEventHandler WizardBack
        {
            add { WizardBackHandlers += value; }
            remove { WizardBackHandlers -= value; }
        }

        public event CancelEventHandler WizardFinish
        {
            add { WizardFinishHandlers += value; }
            remove { WizardFinishHandlers -= value; }
        }

        /// <summary>
        /// The sheet's title while this page shows.
        /// </summary>
        public string Caption
        {
            get { return GetWizardSheet() != null ? GetWizardSheet().Text : string.Empty; }
            set { if (GetWizardSheet() != null) GetWizardSheet().Text = value; }
        }

        public WizardSheet GetWizardSheet()
        {
            return FindForm() as WizardSheet;
        }

        public void SetWizardButtons(WizardButtons buttons)
        {
            GetWizardSheet().SetWizardButtons(buttons);
        }

        public void PressButton(WizardButtons buttons)
        {
            GetWizardSheet().PressButton(buttons);
        }

        internal bool RaiseSetActive()
        {
            return Raise(SetActive);
        }

        /// <summary>
        /// Raises the handlers; true when none cancelled.
        /// </summary>
        internal bool Raise(CancelEventHandler handlers)
        {
            var args = new CancelEventArgs();
            if (handlers != null)
                handlers(this, args);
            return !args.Cancel;
        }
    }

    public class InternalWizardPage : WizardPage
    {
        protected WizardBanner wizardBanner1;

        public InternalWizardPage()
        {
            wizardBanner1 = new WizardBanner { Dock = DockStyle.Top, Size = new Size(320, 65) };
            Controls.Add(wizardBanner1);
        }
    }

    public class WizardBanner : UserControl
    {
        private readonly Label _title = new Label();
        private readonly Label _subtitle = new Label();

        public WizardBanner()
        {
            BackColor = Color.White;
            _title.SetBounds(8, 8, 300, 22);
            _title.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            _subtitle.SetBounds(16, 32, 292, 28);
            Controls.Add(_title);
            Controls.Add(_subtitle);
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string Subtitle
        {
            get { return _subtitle.Text; }
            set { _subtitle.Text = value; }
        }
    }
}
