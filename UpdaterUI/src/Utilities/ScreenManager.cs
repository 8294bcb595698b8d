/*
 * Hides the soft input panel and task bar and stretches the work area over the whole primary
 * screen, then puts both back. The constructor records the current working area and whether each
 * window is visible, so it must run before any change. Maximize hides both windows and sets the
 * work area to the full screen bounds. Restore, and Dispose through it, reapplies the recorded
 * visibility and working area.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UpdaterUI.Utilities
{
    /// <summary>
    /// Windows CE Screen manager
    /// </summary>
    public class ScreenManager : IDisposable
    {
        public struct Rect
        {
            /// <summary>
            /// Turns width and height into edge coordinates; for example, a 240x320 rectangle at
            /// (0,0) gives Right 240 and Bottom 320.
            /// </summary>
            public Rect(Rectangle rect) : this()
            {
                Left = rect.Left;
                Right = rect.Left + rect.Width;
                Top = rect.Top;
                Bottom = rect.Top + rect.Height;
            }

            /// <summary>
            /// The field order Left, Top, Right, Bottom matches the native RECT layout that
            /// SystemParametersInfo reads, so it must not be reordered.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("coredll.dll")]
        static extern IntPtr FindWindowW(
        string lpClassName,
        string lpWindowName);

        [DllImport("coredll.dll")]
        static extern bool IsWindowVisible(
            IntPtr hWnd);

        [DllImport("coredll.dll")]
        static extern int ShowWindow(IntPtr hwnd, uint command);

        enum WindowShowStyle : uint
        {
            /// <summary>Hides the window and activates another window.</summary>
            Hide = 0x0,
            /// <summary>Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position. 
            /// An application should specify this flag when displaying the window 
            /// for the first time.</summary>
            ShowNormal = 0x1,
            /// <summary>Activates the window and displays it as a minimized window.</summary>
            ShowMinimized = 0x2,
        }

        static class WorkArea
        {
            [DllImport("coredll.dll")]
            static extern bool SystemParametersInfo(uint uAction, uint uparam, ref Rect rect, uint fuWinIni);

            const uint SPIF_SENDCHANGE = 0x0002;
            const uint SPI_SETWORKAREA = 0x002F;

            public static void SetWorkArea(Rect rect)
            {
                // SPIF_SENDCHANGE broadcasts the setting change so other top-level windows can
                // re-lay themselves out.
                SystemParametersInfo(SPI_SETWORKAREA, 0, ref rect, SPIF_SENDCHANGE);
            }
        }

        readonly IntPtr _inputPanel;
        readonly IntPtr _taskBar;
        private readonly WindowShowStyle _inputPanelState;
        private readonly WindowShowStyle _taskBarState;
        readonly Rectangle _desktopArea;

        public ScreenManager()
        {
            // Taken before anything is hidden, so Restore can return to the original reserved
            // area.
            _desktopArea = Screen.PrimaryScreen.WorkingArea;
            _inputPanel = FindWindowW("SipWndClass", null);
            _taskBar = FindWindowW("HHTaskBar", null);

            // Save the original states
            if (_inputPanel != IntPtr.Zero)
            {
                // Only visible or hidden is recorded, so a window is later restored with
                // ShowNormal or Hide.
                _inputPanelState = IsWindowVisible(_inputPanel) ? WindowShowStyle.ShowNormal : WindowShowStyle.Hide;
            }

            if (_taskBar != IntPtr.Zero)
            {
                _taskBarState = IsWindowVisible(_taskBar) ? WindowShowStyle.ShowNormal : WindowShowStyle.Hide;
            }
        }

        public void Maximize()
        {
            HideWindow(_inputPanel, WindowShowStyle.Hide);
            HideWindow(_taskBar, WindowShowStyle.Hide);
            // Uses Bounds rather than WorkingArea so the strip the task bar occupied becomes
            // usable.
            WorkArea.SetWorkArea(new Rect(Screen.PrimaryScreen.Bounds));
        }
        public void Restore()
        {
            HideWindow(_inputPanel, _inputPanelState);
            HideWindow(_taskBar, _taskBarState);
            WorkArea.SetWorkArea(new Rect(_desktopArea));
        }

        /// <summary>
        /// Shows or hides according to state; a zero handle from a failed lookup is skipped.
        /// </summary>
        private static void HideWindow(IntPtr window, WindowShowStyle state)
        {
            if (window != IntPtr.Zero) ShowWindow(window, (uint)state);
        }

        public void Dispose()
        {
            // Restoring here returns the screen to its original layout when the manager is
            // disposed.
            Restore();
        }
    }
}
