/*
 * Stand-in for \NandFlash\AutoRun.exe, the datalogger's own program that FlashRun restarts with
 * /noflashrun. It only records that it was started, as which file and with which arguments, as one
 * line appended to AutoRun.log in the temporary folder, and prints the same line.
 */
using System;
using System.IO;
using System.Reflection;

namespace AutoRun
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string line = DateTime.Now.ToString("s") + " started " + Assembly.GetExecutingAssembly().Location + " " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "AutoRun.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
