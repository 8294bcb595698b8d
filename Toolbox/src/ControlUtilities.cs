/*
 * Shows and hides the shared WaitForm for callers. Showing pumps messages once, and hiding
 * reactivates a given form when called on that form's thread.
 */
using System.Windows.Forms;

namespace Toolbox
{
    public static class ControlUtilities
    {
        public static void ShowWaitScreen()
        {
            WaitForm.Instance.Show();
            Application.DoEvents();
        }

        public static void HideWaitScreen(Form f)
        {
            WaitForm.Instance.Hide();
            if(f!=null && !f.InvokeRequired)
            {
                f.Activate();
            }
        }

        public static void HideWaitScreen()
        {
            HideWaitScreen(null);
        }
    }
}
