/*
 * The wizard sheet Program.Main runs. Its five pages: welcome (skipped unless the config shows it),
 * firmware, DeviceWarningPage (only for SDI devices), MonitorUpdatePage and the last page. It
 * listens to IdleDetection and closes when the user has been idle too long; every page change counts
 * as activity. While it shows, the screen is maximized through ScreenManager, and restored when it
 * closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Wizard;
using FirmwareUpdater.Utilities;
using UpdaterUI.Utilities;

namespace UpdaterUI.Forms
{
    public class CreateWizard : WizardSheet, ITimeoutListener
    {
        private readonly Context _context;
        private readonly ScreenManager _screenManager = new ScreenManager();

        public CreateWizard(Context context)
        {
            _context = context;
            Text = AppUtils.GetAssemblyTitle();

            Pages.Add(new WelcomePage(context));
            Pages.Add(new FirmwarePage(context));
            var deviceWarningPage = new DeviceWarningPage(context);
            deviceWarningPage.SetActive += SkipUnlessSdi;
            Pages.Add(deviceWarningPage);
            Pages.Add(new MonitorUpdatePage(context));
            Pages.Add(new LastPage(context));
            foreach (WizardPage page in Pages)
            {
                page.SetActive += RecordActivity;
            }

            Load += CreateWizard_Load;
            FormClosed += CreateWizard_FormClosed;
        }

        private void SkipUnlessSdi(object sender, CancelEventArgs e)
        {
            e.Cancel = _context.Device != DeviceType.SDI;
        }

        private static void RecordActivity(object sender, CancelEventArgs e)
        {
            IdleDetection.LastActivity = DateTime.Now;
        }

        private void CreateWizard_Load(object sender, EventArgs e)
        {
            _screenManager.Maximize();
            IdleDetection.Instance.RegisterListener(this);
        }

        private void CreateWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            IdleDetection.Instance.UnregisterListener(this);
            _screenManager.Restore();
        }

        public void OnTimeout(ITimeoutPublisher publisher)
        {
            BeginInvoke(new MethodInvoker(Close));
        }
    }
}
