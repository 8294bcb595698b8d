/*
 * Drives Toolbox WinForms controls: the InputForm singleton with its on-screen keyboards,
 * OpenFileDialogEx and ImgUtilities.DarkenBitmap. ShowDialog blocks in its own message loop, so
 * each dialog test starts a WinForms Timer first. The Timer's Tick runs inside that loop, where it
 * taps keys or clicks buttons. Protected On* handlers are called through reflection with Raise,
 * and controls are located with a depth-first Find.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Toolbox;
using Xunit;

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// Toolbox controls under Xvfb, with the coredll stand-in's keyboard.
    /// </summary>
    public class ToolboxTests
    {
        public ToolboxTests()
        {
            Support.Init();
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            // The method is looked up by the runtime type of args, so a MouseEventArgs selects the
            // OnMouseDown(MouseEventArgs) overload. If no method matches, GetMethod returns null
            // and Invoke fails.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        /// <summary>
        /// Searches depth first in Controls order and returns the first match, or null if no
        /// control matches.
        /// </summary>
        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                var found = child as T;
                if (found != null && match(found))
                    return found;
                found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Presses the key at (row, column) of the visible keyboard panel as a finger would.
        /// </summary>
        private static void Tap(Control panel, int row, int column, int rows, int columns)
        {
            // The key width uses integer division and the tap lands at the centre of the cell. For
            // an 800-pixel panel with 8 columns, column 3 gives 100 * 3 + 50 = 350.
            int x = panel.Width / columns * column + panel.Width / columns / 2;
            int y = panel.Height / rows * row + panel.Height / rows / 2;
            var args = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Raise(panel, "OnMouseDown", args);
            Raise(panel, "OnMouseUp", args);
        }

        [Fact]
        public void InputFormTypesOnItsKeyboardAndReturnsOk()
        {
            InputForm form = InputForm.Instance;
            form.SetTitle("Please enter Serial Number");
            form.SetMode(CustomKeyboard.Mode.NUMBER);
            form.TextBoxText = string.Empty;
            // The timer is stopped at once in its handler, so the taps run a single time.
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Control panel = Find<CustomKeyboard.NumberKeyboardPanel>(form, p => p.Visible);
                // The number keyboard is treated as 2 rows by 8 columns. The test expects the keys
                // at row 0, columns 3 and 1 to type "4" and "2".
                Tap(panel, 0, 3, 2, 8);
                Tap(panel, 0, 1, 2, 8);
                // The tick handler runs inside ShowDialog's loop, so it pumps messages itself
                // until the typed text reaches the box. It clicks OK only after that.
                Support.PumpUntil(() => form.TextBoxText == "42", 5000);
                Raise(form.btnOK, "OnClick", EventArgs.Empty);
            };
            timer.Start();

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            Assert.Equal("42", form.TextBoxText);
        }

        [Fact]
        public void BackOnTheAlphaKeyboardRemovesTheLastCharacter()
        {
            InputForm form = InputForm.Instance;
            form.SetMode(CustomKeyboard.Mode.ALPHA);
            form.TextBoxText = string.Empty;
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Control panel = Find<CustomKeyboard.AlphaKeyboardPanel>(form, p => p.Visible);
                // The alpha keyboard is treated as 6 rows by 15 columns, and these two taps must
                // add two characters.
                Tap(panel, 3, 2, 6, 15);
                Tap(panel, 3, 3, 6, 15);
                Support.PumpUntil(() => form.TextBoxText.Length == 2, 5000);
                // The tap at row 0, column 13 must remove one character. The text is compared in
                // lower case, so the case the keyboard typed does not matter.
                Tap(panel, 0, 13, 6, 15);
                Support.PumpUntil(() => form.TextBoxText.Length == 1, 5000);
                Raise(form.btnOK, "OnClick", EventArgs.Empty);
            };
            timer.Start();

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            Assert.Equal("a", form.TextBoxText.ToLower());
        }

        [Fact]
        public void CancelLeavesTheInputFormWithCancel()
        {
            InputForm form = InputForm.Instance;
            var timer = new Timer { Interval = 300 };
            // Clicking Cancel inside the modal loop must end ShowDialog with DialogResult.Cancel.
            timer.Tick += (s, e) => { timer.Stop(); Raise(form.btnCancel, "OnClick", EventArgs.Empty); };
            timer.Start();

            Assert.Equal(DialogResult.Cancel, form.ShowDialog());
        }

        [Fact]
        public void OpenFileDialogExReturnsTheChosenFile()
        {
            string dir = Support.TempDir();
            string file = Path.Combine(dir, "G5_APP_V1.00.HEX");
            File.WriteAllText(file, "x");
            using (var dialog = new OpenFileDialogEx(dir, "*.HEX|*.A79"))
            {
                var timer = new Timer { Interval = 500 };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    // The dialog is the most recently opened form while its ShowDialog runs.
                    Form shown = Application.OpenForms.Cast<Form>().Last();
                    // The combo box whose text has no "*" is the name box rather than the filter
                    // box. The full path is typed into it.
                    Find<ComboBox>(shown, c => !c.Text.Contains("*")).Text = file;
                    Find<Button>(shown, b => b.Text.Contains("Open")).PerformClick();
                };
                timer.Start();

                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal(file, dialog.FileName);
            }
        }

        [Fact]
        public void DarkenBitmapKeepsRedAndDarkensGreenAndBlue()
        {
            var bitmap = new Bitmap(2, 2);
            bitmap.SetPixel(1, 1, Color.FromArgb(200, 100, 50));

            Color dark = ImgUtilities.DarkenBitmap(bitmap).GetPixel(1, 1);

            // Red stays at 200, green goes from 100 to 53 and blue from 50 to 0. Only the set
            // pixel is checked.
            Assert.Equal(Color.FromArgb(200, 53, 0).ToArgb(), dark.ToArgb());
        }
    }
}
