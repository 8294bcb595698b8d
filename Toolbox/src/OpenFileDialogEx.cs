/*
 * A file chooser that opens in a given folder and lists the files that match a '|'-separated list
 * of patterns such as "*.HEX|*.A79". It hands on to the Windows Forms OpenFileDialog.
 */
using System;
using System.Windows.Forms;

namespace Toolbox
{
    public class OpenFileDialogEx : IDisposable
    {
        private readonly OpenFileDialog _dialog = new OpenFileDialog();

        public OpenFileDialogEx(string initialDirectory, string filter)
        {
            string patterns = filter.Replace('|', ';');
            _dialog.InitialDirectory = initialDirectory;
            _dialog.Filter = patterns + "|" + patterns;
        }

        public string FileName
        {
            get { return _dialog.FileName; }
        }

        public DialogResult ShowDialog()
        {
            return _dialog.ShowDialog();
        }

        public void Dispose()
        {
            _dialog.Dispose();
        }
    }
}
